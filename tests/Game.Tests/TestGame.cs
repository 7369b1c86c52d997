using System;
using System.IO;
using Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>The game started the way the host starts it, over a fresh data folder that is removed afterwards.</summary>
    public sealed class TestGame : IDisposable
    {
        private TestGame(string folder)
        {
            Folder = folder;
            EngineStub.World.EchoLog = false;
            Host = Bootstrap.Start(folder);
        }

        public string Folder { get; }
        public Bootstrap Host { get; }

        public static TestGame Start() => new TestGame(Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N")));

        /// <summary>Runs a host command and returns what it printed.</summary>
        public string Run(string command) => Host.Commands.Execute(command);

        public void Dispose()
        {
            Host.Dispose();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
