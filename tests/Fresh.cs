using System;
using System.IO;
using UnityEngine;
using Xunit;

using stick.dao;

// The stand-in and the game's singletons are shared state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace stick.tests
{
    /// <summary>A fresh data folder holding the shipped data, with the game's singletons let go.</summary>
    static class Fresh
    {
        public static string Data(bool withShippedFiles = true)
        {
            Server.destoryInstance();
            Engine.Reset();
            string dir = Path.Combine(Path.GetTempPath(), "stickwar-tests", Guid.NewGuid().ToString("N"));
            Engine.SetDataPath(dir);
            if (withShippedFiles)
            {
                foreach (string file in new[] { "stickwar.db", "game_level_configure.xml" })
                    File.Copy(Path.Combine(Application.streamingAssetsPath, file), Path.Combine(dir, file));
            }
            return dir;
        }
    }
}
