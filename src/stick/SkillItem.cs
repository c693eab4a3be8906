using UnityEngine.UI;

namespace stick
{
    /// <summary>
    /// The UI parts of one skill slot in the bar.
    /// </summary>
    struct SkillItem
    {
        /// <summary>
        /// 道具根Button
        /// </summary>
        public Button btnRoot;
        /// <summary>
        /// 道具阴影Image
        /// </summary>
        public Image shadow;
        /// <summary>
        /// 取消选择的Button
        /// </summary>
        public Button btnCancel;

        /// <summary>
        /// 道具数量Text
        /// </summary>
        public Text textCounts;
    }
}
