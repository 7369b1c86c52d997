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
            File.WriteAllText(script, "wait 2\ntree\nquit\nwait 5\n");
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                World.EchoLog = false;
                TestGame.ResetStatics();
                Assert.Equal(0, Host.Program.Main(new[] { "--data", folder, script }));
            }
            finally
            {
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
    }
}
