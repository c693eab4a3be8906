/*
 * Checks that the Loading scene copies the data files into an empty folder, then switches to the
 * main menu, and that a later start leaves existing files alone.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

using stick.example;

namespace stick.tests
{
    public class LoadingTests
    {
        [Fact]
        public void FirstStartCopiesTheDataThenOpensTheMainMenuAndASecondStartCopiesNothing()
        {
            string dir = Fresh.Data(false);
            Program.Start(dir, "Loading");
            Program.Wait(1.5f);
            Assert.True(File.Exists(Path.Combine(dir, "stickwar.db")));
            Assert.True(File.Exists(Path.Combine(dir, "game_level_configure.xml")));
            // At 1.5 seconds both files are already copied, but the scene switches only by 2.5.
            Assert.Equal("Loading", SceneManager.GetActiveScene().name);
            Program.Wait(1f);
            Assert.Equal("MainScene", SceneManager.GetActiveScene().name);
            Assert.NotNull(GameObject.FindGameObjectWithTag("AdverManager"));

            string xml = Path.Combine(dir, "game_level_configure.xml");
            File.WriteAllText(xml, "<configure/>");
            // The hand-written xml survives the second start, so a file already present is not
            // copied again.
            Program.Start(dir, "Loading");
            Program.Wait(2.5f);
            Assert.Equal("<configure/>", File.ReadAllText(xml));
        }
    }
}
