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
            using var battle = new Battle();
            battle.Matched();
            System.IO.File.WriteAllText("/tmp/tg/log.txt", battle.Log);
            Assert.Equal(TatamiClientState.Authenticated, battle.Controller.TatamiClient.State);
            Assert.Equal(2, battle.Game.Mercenaries.Count);
            Assert.DoesNotContain("[Exception]", battle.Log);
        }
    }
}
