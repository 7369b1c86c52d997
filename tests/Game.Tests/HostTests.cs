/*
 * Drives the command-line host and its object path lookup. The first test runs Host.Program.Main
 * on a script file with console output captured into a writer. It expects each command to be
 * echoed with a "> " prefix up to quit, and nothing after it. The second test boots a test game
 * and checks how a "#n" suffix picks one of several siblings that share a name.
 */
using System;
using System.IO;
using EngineStub;
using Xunit;

namespace Game.Tests
{
    public class HostTests
    {
        [Fact]
        public void HostRunsAScriptOfCommandsUntilQuit()
        {
            var folder = Path.Combine(Path.GetTempPath(), "game-host-" + Guid.NewGuid().ToString("N"));
            var script = Path.Combine(Path.GetTempPath(), "game-host-" + Guid.NewGuid().ToString("N") + ".txt");
            // The wait 5 after quit must never run: the test expects World.Time between 2 and 2.1,
            // which only the wait 2 accounts for.
            File.WriteAllText(script, "wait 2\ntree\nquit\nwait 5\n");
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                // Main runs without TestGame.Start here, so engine log echo is turned off and the
                // shared statics are reset by hand first.
                World.EchoLog = false;
                TestGame.ResetStatics();
                Assert.Equal(0, Host.Program.Main(new[] { "--data", folder, script }));
            }
            finally
            {
                // These run in finally so that a failing Main still restores the console and
                // removes the temporary script and data folder.
                Console.SetOut(console);
                File.Delete(script);
                Directory.Delete(folder, true);
            }

            var text = output.ToString();
            Assert.Contains("> wait 2", text);
            Assert.Contains("> tree", text);
            Assert.Contains("> quit", text);
            Assert.DoesNotContain("> wait 5", text);
            Assert.InRange(World.Time, 2f, 2.1f);
        }

        [Fact]
        public void APathPicksTheNthOfTheSiblingsThatShareAName()
        {
            using (var game = TestGame.Start())
            {
                game.Boot();
                game.Run("click Buttons/CampaignsButton");
                // The index counts from 1: CampaignSector(Clone)#2 is the second sector, expected
                // locked until level 5.
                Assert.Contains("CampaignSector(Clone)#2\n    Lock\n      LockText  Text \"Opens at level 5\"", game.Tree("SectorsContent"));

                // A path may begin at any object with that name. The "#n" applies per segment: the
                // second hex overall, then the first hex under the second sector, then the second
                // hex there.
                Assert.Equal("c1m2", Mission("MissionHex(Clone)#2"));
                Assert.Equal("c3m1", Mission("CampaignSector(Clone)#2/Scroll/Grid/MissionHex(Clone)"));
                Assert.Equal("c3m2", Mission("SectorsContent/CampaignSector(Clone)#2/Scroll/Grid/MissionHex(Clone)#2"));
                // An index past the last sibling gives an error text rather than an exception.
                Assert.Equal("no active object at MissionHex(Clone)#9", game.Run("click MissionHex(Clone)#9"));
            }
        }

        private static string Mission(string path) => Host.Commands.Find(path).GetComponent<Campaigns.UI.CampaignMissionButton>().Settings.Id;
    }
}
