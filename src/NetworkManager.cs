// Stand-in for the client of the school's sign-in and score server: there is no such server here,
// so only a guest sign-in succeeds and a cleared stage is printed instead of sent.
using UnityEngine;

namespace Zensator.DinoHatchery
{
    public static class NetworkManager
    {
        /// <summary>
        /// Signed in; without a server only a guest sign-in counts.
        /// </summary>
        public static bool isLogin => DhNetDataCenter.IsGuest;

        public static bool isGuestLogin => DhNetDataCenter.IsGuest;

        /// <summary>
        /// Opens the lobby's sign-in popup.
        /// </summary>
        public static void Login()
        {
            DhScene_Lobby.Instance.Setting.Popup_Login.SetActive(true);
        }

        public static void StageClear(int grade, int stage, int subStage)
        {
            Debug.Log($"StageClear: grade {grade}, stage {stage}, sub-stage {subStage} (no server to send it to)");
        }
    }
}
