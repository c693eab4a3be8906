/*
 * Keeps in-memory choices for the current session in a lazily created singleton: whether the game
 * has been entered yet, the selected progress, the current level ID and the current game type with
 * its level index. None of it is saved, so a new process starts from defaults.
 */
using System.Collections.Generic;

namespace stick.dao
{
    public class GameTmpConfigure
    {
        private static GameTmpConfigure _instance;

        /// <summary>
        /// Starts true and is changed only by enterGame, which sets it to false.
        /// </summary>
        private bool isFirstEnter = true;
        private int _selectedProgress;
        private int _currLevelID;
        private int _currGameType;
        private int _currLevelIndex;

        private GameTmpConfigure() {}

        public static GameTmpConfigure getInstance()
        {
            // Creates the instance on first use, with no locking.
            if (_instance == null)
            {
                _instance = new GameTmpConfigure();
            }

            return _instance;
        }

        public bool isFirstEnterGame()
        {
            return isFirstEnter;
        }

        public void enterGame() { isFirstEnter = false;}

        public void setSelectedProgress(int progress_id)
        {
            _selectedProgress = progress_id;
        }

        public int getSelectedProgress()
        {
            return _selectedProgress;
        }

        public void setCurrentLevel(int levelID)
        {
            _currLevelID = levelID;
        }
    
        public int getCurrentLevelID()
        {
            return _currLevelID;
        }

        /// <summary>
        /// Sets both values together so they stay a matching pair.
        /// </summary>
        public void setCurrLevelInfo(int gameType, int levelIndex)
        {
            _currGameType = gameType;
            _currLevelIndex = levelIndex;
        }

        public KeyValuePair<int, int> getCurrLevelInfo()
        {
            // Key is the game type and Value is the level index.
            return new KeyValuePair<int, int>(_currGameType, _currLevelIndex);
        }
    }
}
