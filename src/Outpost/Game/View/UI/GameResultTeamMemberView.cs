/*
 * Shows one mercenary in the result roster. It fills the name, medals, level and MVP badge, then
 * renders the mercenary's class model at its level into a RawImage. On Win or Lose it plays a
 * victory or defeat animation. If no class model is found for the ClassId and Level, the entry
 * destroys itself. OnDestroy also destroys the renderer's object, which this view created.
 */
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Model.Game;
using Pellabex.Parzival.Graphics;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using Pellabex.Senso.Model;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Pellabex.Outpost.Game.View.UI
{
    public class GameResultTeamMemberView : BaseUIView
    {
        [SerializeField] private TMP_Text nameText;
        [SerializeField] private TMP_Text medalText;
        [SerializeField] private TMP_Text levelText;
        [SerializeField] private GameObject mVPGameObject;
        [SerializeField] private TMP_Text mVPText;
        [SerializeField] private Image editorImage;
        [SerializeField] private RawImage image;

        private RenderTextureRenderer renderTextureRenderer;

        public void Init(string id, BaseUIView parent, GameResulMercenaryData gameResultMercenaryData, GameResult gameResult)
        {
            base.Init(id, parent);
            nameText.text = gameResultMercenaryData.Name;
            medalText.text = gameResultMercenaryData.Medals.ToString();
            // The level is passed as the format argument of the localized level text.
            LocalisationManager.ApplyFormattedLocaleId(levelText, "mercenary_result_level_text", gameResultMercenaryData.Level);
            mVPGameObject.SetActive(gameResultMercenaryData.MVP);

            if (gameResultMercenaryData.MVP)
            {
                LocalisationManager.ApplyLocaleId(mVPText, "mvp");
            }

            // editorImage is hidden and the RawImage that receives the render texture is shown.
            editorImage.gameObject.SetActive(false);
            image.gameObject.SetActive(true);

            var classModel = ConfigManager.ConfigModel.GetClassById(gameResultMercenaryData.ClassId,
                gameResultMercenaryData.Level);
            if (classModel != null)
            {
                // The model renders into a 512×512 texture, which is displayed at 400×400 units.
                renderTextureRenderer =
                    RenderTextureRenderer.CreateMercenaryRenderer(classModel, image, 512, 512);
                image.GetComponent<RectTransform>().sizeDelta = new Vector2(400, 400);
                
                // Draw and None trigger no animation.
                switch (gameResult)
                {
                    case GameResult.Lose:
                        renderTextureRenderer.TriggerGameResultDefeatAnimation();
                        break;
                    case GameResult.Win:
                        renderTextureRenderer.TriggerGameResultVictoryAnimation();
                        break;
                }
            }
            else
            {
                // No class model was found for this ClassId and Level, so this entry removes
                // itself.
                this.SafeDestroy();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // The renderer lives on its own GameObject, so it must be destroyed along with this
            // view.
            if (renderTextureRenderer != null)
            {
                Destroy(renderTextureRenderer.gameObject);
            }
        }
    }
}
