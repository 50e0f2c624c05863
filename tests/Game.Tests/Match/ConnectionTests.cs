using Pellabex.Outpost.Game;
using Pellabex.Outpost.Net;
using Pellabex.Senso.Model;
using UnityEngine;
using Xunit;

namespace Game.Tests.Match
{
    public class ConnectionTests : EngineTest
    {
        [Fact]
        public void MatchmakingBuildsTheGameFromGameInfo()
        {
            var log = new System.IO.StreamWriter("/tmp/tg/log.txt") { AutoFlush = true };
            System.Console.SetError(log);
            System.Console.SetOut(log);
            using var battle = new Battle();
            battle.Matched();
            Assert.Equal(TatamiClientState.Authenticated, battle.Controller.TatamiClient.State);
            Assert.Equal(2, battle.Game.Mercenaries.Count);
        }
    }
}
