/*
 * Boots the game. Awake loads data from the assigned JSON asset, publishes the static Instance,
 * sets the GUI prefab path, initialises the net data and fills one feature setting per sub-stage.
 * Start then asks the scene manager for the configured first scene. It also exposes the scene
 * objects and stage quiz wired in the inspector, and opens or closes the paint panel while hiding
 * or restoring the tutorial's paint and brush hints.
 */
using UnityEngine;

namespace Zensator.DinoHatchery
{
    public class DhRoot : MonoBehaviour
    {
        public static DhRoot Instance;
        /// <summary>
        /// The four arithmetic operator characters, held in the char array form that string.Split
        /// accepts.
        /// </summary>
        public static char[] Separator = new char[] { '+', '-', '×', '÷' };

        #region Setting
        [System.Serializable]
        public class NManager
        {
            public JSceneManager SceneManager;
            public JSoundManager SoundManager;

            public DhScene_Lobby Scene_Lobby;
            public DhScene_MainGame Scene_MainGame;
            public DhScene_Rank Scene_Rank;

            public DhStageQuiz StageQuiz;
        }

        [System.Serializable]
        public class NGameSetting
        {
            public TextAsset DataInfoJson;

            public bool Sound = true;
            public int StartStage = 1;
            public float GameSpeed = 1.0f;

            public string StartScene = "DhScene_Lobby";
        }

        [System.Serializable]
        public class NResourceSetting
        {
            /// <summary>
            /// Fifteen slots are allocated up front; the objects themselves come from the
            /// inspector.
            /// </summary>
            public GameObject[] NumberFonts = new GameObject[15];
        }

        public class NStageSetting
        {
            public bool UseBlockShuffle = false;
            public bool UseTrapBlock = false;
            public bool UseIceBlock = false;

        }

        #endregion

        public NManager Manager = new NManager();
        public NGameSetting GameSetting = new NGameSetting();
        public NResourceSetting ResourceSetting = new NResourceSetting();
        /// <summary>
        /// Sized to MaxSubStage; every slot stays null until Awake fills it.
        /// </summary>
        public NStageSetting[] StageSetting = new NStageSetting[DhNetDataCenter.MaxSubStage];

        //ui
        public GameObject Paint;


        public void Awake()
        {
            DhDataInfoManager.LoadAll(GameSetting.DataInfoJson);

            Instance = this;
            JWindow_base.GuiPath = "Assets/Data/04. DinoHatchery/02. Gui/Prefabs/";

            DhNetDataCenter.InitDatas();

            //stage
            for (int i = 0; i < DhNetDataCenter.MaxSubStage; i++)
            {
                // Index 0 uses no special blocks, 1 and 2 add trap blocks, and 3 onward add ice
                // blocks as well. Block shuffling is off for every index, e.g. with 8 sub-stages,
                // indices 3 to 7 get both ice and traps.
                if (i < 1)
                    StageSetting[i] = new NStageSetting { UseBlockShuffle = false, UseIceBlock = false, UseTrapBlock = false };
                else if (i < 3)
                    StageSetting[i] = new NStageSetting { UseBlockShuffle = false, UseIceBlock = false, UseTrapBlock = true };
                else if (i < 6)
                    StageSetting[i] = new NStageSetting { UseBlockShuffle = false, UseIceBlock = true, UseTrapBlock = true };
                else
                    StageSetting[i] = new NStageSetting { UseBlockShuffle = false, UseIceBlock = true, UseTrapBlock = true };
            }
        }
        public void Start()
        {
            // Runs after Awake, so the data and stage settings exist before the first scene is
            // requested.
            changeStartScene();
        }
        private void changeStartScene()
        {
            // The call is not awaited, so Start returns without waiting for the scene to load.
            Manager.SceneManager.ChangeScene(GameSetting.StartScene, null, null, false).WrapErrors();
        }


        #region Data

        public DhScene_Lobby Scene_Lobby
        {
            get { return Manager.Scene_Lobby; }
        }
        public DhScene_MainGame Scene_MainGame
        {
            get { return Manager.Scene_MainGame; }
        }

        public DhScene_Rank Scene_Rank
        {
            get { return Manager.Scene_Rank; }
        }


        public DhStageQuiz StageQuiz
        {
            get
            {
                return Manager.StageQuiz;

            }
        }

        #endregion

        #region UI PAint
        public void OnClick_OpenPaint()
        {
            Paint.SetActive(true);
            // The tutorial may be absent, so its hint objects are touched only when it exists;
            // closing the panel turns them back on.
            if (null != DhTutorial.Instance)
            {
                DhTutorial.Instance.PaintActing.SetActive(false);
                DhTutorial.Instance.BrushActing.SetActive(false);
            }
        }
        public void OnClick_ClosePaint()
        {
            Paint.SetActive(false);
            if (null != DhTutorial.Instance)
            {
                DhTutorial.Instance.PaintActing.SetActive(true);
                DhTutorial.Instance.BrushActing.SetActive(true);
            }
        }
        #endregion
    }
}
