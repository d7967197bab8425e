/*
 * Shows one sub-stage's lock state and earned stars by enabling its button and tinting three star
 * images.
 */
#region using

using Zensator.DinoHatchery;

using UnityEngine;
using UnityEngine.UI;

#endregion

namespace Zensator.DinoHatchery
{
    public class DhSubStageInfo : MonoBehaviour
    {
        /// <summary>
        /// Grey with alpha 233/255, used for stars not yet earned.
        /// </summary>
        public static Color DefaultStarColor = new Color(113f / 255, 101f / 255, 101f / 255, 233f / 255);
        public Button Button;
        public Image[] StarImages = new Image[3];

        public void InitInfo(DhNetData_StageInfo netData)
        {
            // 데이터가 없을 경우 배경이미지에서 설정한 기본값 사용
            if (netData == null) return;

            Button.interactable = !netData.IsLock;

            // For example, StarCount 2 turns images 0 and 1 white and image 2 grey; 3 or more
            // makes all three white.
            for (int i = 0; i < 3; i++)
            {
                // 언락상태 설정
                StarImages[i].color = i < netData.StarCount ? Color.white : DefaultStarColor;
            }
        }
    }
}
