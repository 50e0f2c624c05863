/*
 * Shows a percentage text whose fill follows a target ratio. SetTextProgress only stores the
 * target. Each Update moves the shown ratio a fifth of the remaining gap, shifts the font
 * material's face texture offset and prints the floored percentage.
 */
using Pellabex.Parzival.UI.View;
using TMPro;
using UnityEngine;

namespace Pellabex.Outpost.UI.View
{
    public class ProgressTextView : BaseUIView
    {
        #region Editor Variables

        [SerializeField] private TextMeshProUGUI textMesh;

        #endregion

        #region Constants

        private const float MinValue = -0.6f;
        private const float MaxValue = 0.5f;
        private const float ValueDif = MaxValue - MinValue;

        private const string FaceTextureId = "_FaceTex";

        #endregion

        #region Public Methods

        public void SetTextProgress(float ratio)
        {
            targetRatio = ratio;
        }

        #endregion

        #region Local Variables

        private float ratio;
        private float targetRatio;

        #endregion

        #region Unity

        private void Update()
        {
            // From 0 toward 1, the ratio goes 0.2, 0.36, 0.488, shown as 20, 36 and 48 percent.
            ratio += (targetRatio - ratio) / 5f;
            if (Mathf.Approximately(ratio, targetRatio)) ratio = targetRatio;

            // Offset y is -0.6 + 1.1 × (1 − ratio): 0.5 at ratio 0, −0.05 at 0.5 and −0.6 at 1.
            textMesh.fontMaterial.SetTextureOffset(FaceTextureId, new Vector2(0, MinValue + ValueDif * (1-ratio)));

            
            var percentage = Mathf.FloorToInt(ratio * 100);
            textMesh.text = $"{percentage}<size=-30>%";
        }

        #endregion
    }
}
