/*
 * Drives the Bench scene through a Player started directly in it, checking the unit queue's
 * printed grid, the camera pan, the wheel material's _MotionAmount and the cloud wrap. Each test
 * makes its own Player, so each one begins on a fresh scene and data folder.
 */
using UnityEngine;
using Xunit;

namespace stick.tests
{
    /// <summary>The test-bench scripts in the Bench scene.</summary>
    public class BenchTests
    {
        /// <summary>
        /// Path prefix of the test screen's widgets; each command joins it with a widget name and
        /// an argument.
        /// </summary>
        const string Screen = "Canvas/test_screen/";

        [Fact]
        public void TheTestScreenInsertsRemovesAndDisplaysTheQueueByRow()
        {
            var p = new Player("Bench");
            foreach (int type in new[] { 1, 1, 5, 2, 0 })
                p.Do("set " + Screen + "dropdown_type " + type, "click " + Screen + "btn_insert");
            string grid = p.Do("click " + Screen + "btn_display");
            // Rows group by type, not by insert order: the type 0 inserted last still lands in row
            // 0, and both type 1 inserts share row 1.
            Assert.Contains("row 0: giant - - -", grid);
            Assert.Contains("row 1: swordsman swordsman - -", grid);
            Assert.Contains("row 2: archer - - -", grid);
            Assert.DoesNotContain("row 3", grid);

            // Removing the only entry of row 0 drops that row, so every later row moves up by one.
            grid = p.Do("set " + Screen + "input_row 0", "set " + Screen + "input_col 0", "click " + Screen + "btn_remove", "click " + Screen + "btn_display");
            Assert.Contains("row 0: swordsman swordsman - -", grid);
            Assert.Contains("row 1: archer - - -", grid);
            Assert.DoesNotContain("row 2", grid);
        }

        [Fact]
        public void DraggingTheBackgroundPansTheCameraWithinItsRange()
        {
            var p = new Player("Bench");
            p.Do("drag Canvas/background 320");
            // A 320-pixel drag moves the camera 320 × 41 / 1280 = 10.25 units, opposite to the
            // drag.
            Assert.Equal(-320 * 41f / 1280, Camera.main.transform.position.x, 3);
            p.Do("drag Canvas/background 1280");
            // At that rate a 1280-pixel drag alone moves 41 units, past the range, so x stops at
            // -23.
            Assert.Equal(-23f, Camera.main.transform.position.x, 3);
            p.Do("drag Canvas/background -5000");
            // A large drag the other way stops at +23, so the range is symmetric.
            Assert.Equal(23f, Camera.main.transform.position.x, 3);
        }
    
        [Fact]
        public void TheWheelBlursWithItsSpinUpToTheClamp()
        {
            var p = new Player("Bench");
            Material material = p.Find("Bench/wheel").GetComponent<MeshRenderer>().material;
            int amount = Shader.PropertyToID("_MotionAmount");
            p.Do("key UpArrow 1");
            Assert.Equal(0.1f, material.GetFloat(amount), 2);
            p.Do("key UpArrow 5");
            // More up presses stop at 0.25, and enough down presses reach the same clamp negated.
            Assert.Equal(0.25f, material.GetFloat(amount), 3);
            p.Do("key DownArrow 12");
            Assert.Equal(-0.25f, material.GetFloat(amount), 3);
        }

        [Fact]
        public void TheCloudsWrapTheFrontPieceBehindTheOther()
        {
            var p = new Player("Bench");
            RectTransform first = p.Find("Canvas/clouds/cloud_0").GetComponent<RectTransform>();
            RectTransform second = p.Find("Canvas/clouds/cloud_1").GetComponent<RectTransform>();
            // The two cloud pieces start one width, 80, apart, with the second to the left of the
            // first.
            Assert.Equal(-80f, second.anchoredPosition.x - first.anchoredPosition.x, 3);
            p.Do("wait 12");
            // After one width the first piece has moved behind the second.
            Assert.Equal(-80f, first.anchoredPosition.x - second.anchoredPosition.x, 1);
            Assert.InRange(second.anchoredPosition.x, 0f, 80f);
        }
    }
}
