using System.Linq;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Persistence;
using Pellabex.Outpost.UI.View;
using Pellabex.Senso.Model;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.App
{
    public class MenuTests : AppTest
    {
        [Fact]
        public void PlayOpensTheMercenarySelectionWhoseTileSelectsTheMercenaryAndStartsTheMatch()
        {
            using var server = new ServerStandIn();
            StartApp(server, withMenu: true);

            Find<MainMenuPanelView>().SurvivalGameModePlayButtonClick();
            var tiles = Find<MercenarySelectionPanelView>().GetComponentsInChildren<MercenaryItemView>();
            Assert.Equal(new[] { "soldier", "sniper" }, tiles.Select(t => t.UserMercenary.ClassId));
            Click(tiles[1].GetComponent<Button>());

            Assert.Equal("sniper", AppUser.Instance.SelectedMercenary.ClassId);
            Assert.Equal("sniper", PlayerPrefs.GetString("selected_user_mercenary_class_id", null));
            RunUntil(() => SceneManager.GetActiveScene().buildIndex == 1, "the game scene did not load");
            var sceneData = Assert.IsType<GameSceneData>(OutpostModel.LoadSceneData);
            Assert.Equal(GameMode.Survival, sceneData.GameMode);
            Assert.Equal(GameUserMode.Player, sceneData.GameUserMode);
            AssertNoException();
        }
    }
}
