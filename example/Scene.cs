/*
 * Builds the game's object hierarchy in code. Load creates an inactive holder for templates and an
 * inactive root, adds the game's managers and scenes as named children and wires their references
 * by hand. fill then walks the public fields of the game's own components by reflection, giving
 * each empty asset, GameObject or component field a new child or a blank asset named after that
 * field. Several objects are then reparented into the nesting the game expects. The root stays
 * inactive until the last step, so the components wake only after every field is set.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using XDPaint;
using Zensator;
using Zensator.DinoHatchery;
using Object = UnityEngine.Object;

namespace Example
{
    /// <summary>
    /// Builds the game's scene as the engine would load it: the game's real components, every
    /// field they read set, each object named after the field it fills.
    /// </summary>
    public static class Scene
    {
        /// <summary>
        /// The sound manager gets one blank clip for each of these names.
        /// </summary>
        public static readonly string[] ClipNames =
        {
            DhBase.LobbyBGMName, DhBase.InGameBGMName, DhBase.AnswerSoundFileName, DhBase.ButtonClickSoundFileName,
            DhBase.ItemClickSoundFileName, DhBase.ReverseBlockSoundFileName, DhBase.WrongBlockSoundFileName,
            DhBase.StartSoundFileName, DhBase.CountDownSoundFileName,
        };

        /// <summary>
        /// Drops any earlier scene, builds this one hidden, then activates it: DhRoot's Awake and
        /// Start load the data, set the stage rules and open the lobby.
        /// </summary>
        public static GameObject Load()
        {
            Engine.Reset();
            // The question table is read as raw bytes from the data folder; a missing file throws
            // here, before any object is built.
            var questions = new TextAsset(File.ReadAllBytes(Path.Combine(Application.dataPath, "Data/00. DataInfo/QuestionTable.txt")));
            var prefabs = new GameObject("Prefabs");
            // The holder stays inactive, so templates created under it never run as live objects.
            prefabs.SetActive(false);
            var rootGo = new GameObject("Root");
            // Kept inactive until the end of Load, so no component here wakes up while its fields
            // are still half set.
            rootGo.SetActive(false);

            var root = rootGo.AddComponent<DhRoot>();
            child<JScheduler>(rootGo, "JScheduler");
            var sound = child<JSoundManager>(rootGo, "JSoundManager");
            sound.Clips = ClipNames.Select(n => new AudioClip { name = n }).ToArray();
            var window = child<JWindowManager>(rootGo, "JWindowManager");
            // fill must come first, since it is what creates _fade_image.
            fill(window);
            // The fade image starts fully transparent black.
            window._fade_image.color = new Color(0f, 0f, 0f, 0f);
            buildEffects(child<DhEffectManager>(rootGo, "DhEffectManager"), prefabs);
            var option = child<DhOptionManager>(rootGo, "DhOptionManager");
            fill(option);
            option.SoundSetting.BackgroundSoundImage.sprite = option.SoundSetting.SpeakerIcons[0];
            option.SoundSetting.EffectSoundImage.sprite = option.SoundSetting.SpeakerIcons[0];
            // fill creates both sound icons directly under the option manager; moving them under
            // OptionGO makes them show and hide with the option panel.
            option.SoundSetting.BackgroundSoundImage.transform.SetParent(option.OptionGO.transform);
            option.SoundSetting.EffectSoundImage.transform.SetParent(option.OptionGO.transform);
            child<DhFpsInfo>(rootGo, "DhFpsInfo");

            var sceneManager = child<JSceneManager>(rootGo, "JSceneManager");
            var lobby = child<DhScene_Lobby>(sceneManager.gameObject, "DhScene_Lobby");
            var mainGame = child<DhScene_MainGame>(sceneManager.gameObject, "DhScene_MainGame");
            var rank = child<DhScene_Rank>(sceneManager.gameObject, "DhScene_Rank");
            var paint = child<DhPaint>(rootGo, "Paint");
            paint.PaintManager = child<PaintManager>(paint.gameObject, "PaintManager");

            root.Manager = new DhRoot.NManager
            {
                SceneManager = sceneManager, SoundManager = sound,
                Scene_Lobby = lobby, Scene_MainGame = mainGame, Scene_Rank = rank,
                StageQuiz = child<DhStageQuiz>(mainGame.gameObject, "DhStageQuiz"),
            };
            root.GameSetting.DataInfoJson = questions;
            root.Paint = paint.gameObject;
            // One blank Image template per character, in string order: digits at 0 to 9, then "+",
            // "-", "×", "÷", ".". With operator glyphs at NumberFonts[(int)type + 9], Add (1)
            // reads index 10, "+", and Div (4) reads index 13, "÷".
            root.ResourceSetting.NumberFonts = "0123456789+-×÷.".Select(c => prefab<Image>(prefabs, c.ToString()).gameObject).ToArray();

            buildLobby(lobby, paint.gameObject);
            buildMainGame(mainGame, root.Manager.StageQuiz, prefabs);
            rank.Setting.ListItem = prefab<DhListItem_Rank>(prefabs, "ListItem").gameObject;
            fill(rank);
            // fill creates ContentGo beside ScrollViewGo; it is then moved into the scroll view.
            rank.Setting.ContentGo.transform.SetParent(rank.Setting.ScrollViewGo.transform);

            // A last pass over every game component under the root and the holder, inactive ones
            // included. Fields that are already set are skipped, so the wiring done above is kept.
            foreach (var component in rootGo.GetComponentsInChildren<MonoBehaviour>(true).Concat(prefabs.GetComponentsInChildren<MonoBehaviour>(true)))
            {
                fill(component);
            }
            // The scenes and the paint object start hidden, so only what the game's own start-up
            // turns on appears.
            foreach (var go in new[] { paint.gameObject, lobby.gameObject, mainGame.gameObject, rank.gameObject })
            {
                go.SetActive(false);
            }
            // Every GameObject field of the lobby's Setting, such as its popups, starts hidden.
            foreach (var go in lobby.Setting.GetType().GetFields().Select(f => f.GetValue(lobby.Setting)).OfType<GameObject>())
            {
                go.SetActive(false);
            }

            rootGo.SetActive(true);
            return rootGo;
        }

        /// <summary>
        /// The Wrong effect gets two empty sprite slots, which the final fill pass turns into blank
        /// sprites named WrongSprites0 and WrongSprites1.
        /// </summary>
        private static void buildEffects(DhEffectManager effects, GameObject prefabs)
        {
            effects.Prefabs.Click = prefab<DhEffectMovingStar>(prefabs, "Click").gameObject;
            var wrong = prefab<DhEffectWrong>(prefabs, "Wrong");
            wrong.WrongSprites = new Sprite[2];
            effects.Prefabs.Wrong = wrong.gameObject;
            effects.Prefabs.ResultWin = prefab<DhEffectBase>(prefabs, "ResultWin").gameObject;
            effects.Prefabs.IceExplosion = prefab<DhEffectBase>(prefabs, "IceExplosion").gameObject;
            // Every DhEffectBase template under the holder at this point is given a one-second
            // duration.
            foreach (var effect in prefabs.GetComponentsInChildren<DhEffectBase>(true))
            {
                effect.Duration = 1f;
            }
        }

        private static void buildLobby(DhScene_Lobby lobby, GameObject paint)
        {
            var setting = lobby.Setting;
            setting.Popup_Infomation = child<DhInformation>(lobby.gameObject, "Popup_Infomation").gameObject;
            var tutorial = child<DhTutorial>(lobby.gameObject, "Popup_Tutorial");
            setting.Popup_Tutorial = tutorial.gameObject;
            tutorial.Paint = paint;
            // fill creates the popups' parts as flat children; the steps below move them into
            // their nesting.
            fill(lobby);
            fill(tutorial);
            // The children are collected into an array first, because reparenting them changes the
            // indexes being read.
            var pages = Enumerable.Range(0, tutorial.transform.childCount).Select(tutorial.transform.GetChild).ToArray();
            // Every tutorial child except the three named popups goes under Popup_GameDesc.
            foreach (var page in pages.Where(p => p.gameObject != tutorial.Popup_OkCancle && p.gameObject != tutorial.Popup_TutorialEnd && p.gameObject != tutorial.Popup_GameDesc))
            {
                page.SetParent(tutorial.Popup_GameDesc.transform);
            }
            foreach (var go in new[] { tutorial.Desc.gameObject, tutorial.NextDesc.gameObject, tutorial.ArrowActing })
            {
                go.transform.SetParent(tutorial.ControlDesc.transform);
            }
            tutorial.FeverText.transform.SetParent(tutorial.FeverDesc.transform);
            tutorial.FeverGuageDesc.transform.SetParent(tutorial.FeverDesc.transform);
            // Each item text goes under its item object, and the item objects go under ItemDesc.
            for (int i = 0; i < tutorial.ItemGOs.Length; i++)
            {
                tutorial.ItemTexts[i].transform.SetParent(tutorial.ItemGOs[i].transform);
                tutorial.ItemGOs[i].transform.SetParent(tutorial.ItemDesc.transform);
            }
            for (int i = 0; i < 4; i++)
            {
                // Four tutorial blocks are placed under ControlDesc, with values 7, 3, 7, 5 and
                // face texts "3+4", "1+2", "7", "5" paired by index.
                var block = child<DhTutorialQuizBlock>(tutorial.ControlDesc, "Block" + (i + 1));
                block.Value = new[] { 7, 3, 7, 5 }[i];
                fill(block);
                // Front exists only after fill, so the Text is added after it.
                block.Front.AddComponent<Text>().text = new[] { "3+4", "1+2", "7", "5" }[i];
            }
            lobby.LoginInfo.Id.transform.SetParent(setting.Popup_Login.transform);
            lobby.LoginInfo.Password.transform.SetParent(setting.Popup_Login.transform);
            // The password content type is set both on the stored setting and on the field itself.
            lobby.LoginInfo.PasswordContentType = InputField.ContentType.Password;
            lobby.LoginInfo.Password.contentType = InputField.ContentType.Password;
            lobby.SubStage.StageTitle.transform.SetParent(setting.Popup_SubStageSelect.transform);
            foreach (var info in lobby.SubStage.StageInfos)
            {
                info.transform.SetParent(setting.Popup_SubStageSelect.transform);
            }
        }

        private static void buildMainGame(DhScene_MainGame mainGame, DhStageQuiz quiz, GameObject prefabs)
        {
            var gui = mainGame.GuiSetting;
            gui.CountDownPrefab = prefab<DhStageCountDown>(prefabs, "CountDownPrefab").gameObject;
            // Two empty slots, which the final fill pass turns into images named FeverVignetting0
            // and FeverVignetting1.
            gui.FeverVignetting = new Image[2];
            fill(mainGame);
            foreach (var text in new[] { gui.ResultScore, gui.ResultUseItemCount, gui.ResultRemainTime })
            {
                text.transform.SetParent(gui.DhScene_Result.transform);
            }
            var result = gui.DhScene_Result.Setting;
            result.CrownGrowImage.transform.SetParent(result.CrownRoot.transform);
            result.SkullGrowImage.transform.SetParent(result.SkullRoot.transform);
            gui.ComboText.transform.SetParent(gui.ComboImage.transform);
            // These popups, fever images, vignetting and combo parts start hidden.
            foreach (var go in new[] { gui.PausePopup, gui.HelpPopup, gui.FeverImage.gameObject, gui.FeverFever.gameObject, gui.VignettingRoot, gui.ComboImage.gameObject, gui.Paint })
            {
                go.SetActive(false);
            }
            var egg = mainGame.EggInfo;
            egg.EggMeshRenderer.transform.SetParent(egg.EggAnimator.transform);
            egg.EggBrokenAnimator.transform.SetParent(egg.EggBrokenRoot.transform);
            foreach (var renderer in egg.EggBrokenRenderers)
            {
                renderer.transform.SetParent(egg.EggBrokenRoot.transform);
            }

            quiz.StageBlockRoot = child<AutoResizeGridLayoutGroup>(quiz.gameObject, "StageBlockRoot").transform;
            ((RectTransform)quiz.StageBlockRoot).sizeDelta = new Vector2(700f, 560f);
            quiz.QuestionTextPrefab = prefab<Text>(prefabs, "QuestionTextPrefab").gameObject;
            quiz.QuestionBlankPrefab = prefab<Text>(prefabs, "QuestionBlankPrefab").gameObject;
            var block = prefab<DhStageQuizBlock>(prefabs, "StageBlockPrefab");
            fill(block);
            // A block template's overlay parts start hidden; Player's describe reports trap and
            // ice from exactly these objects being active.
            foreach (var go in new[] { block.Selection, block.FontRoot, block.HintIndicatorImage.gameObject, block.TrapFrameImage.gameObject, block.TrapBackImage.gameObject, block.IceImage.gameObject })
            {
                go.SetActive(false);
            }
            quiz.StageBlockPrefab = block.gameObject;

            var items = new[] { DhStageItem.eItemType.BonusScore, DhStageItem.eItemType.StopTimer, DhStageItem.eItemType.Hint };
            foreach (var type in items)
            {
                // Each item is named after its enum value, for example "Hint", so a path can find
                // it; each one starts with 2 uses, a 5 s cool time and a 3 s duration.
                var item = child<DhStageItem>(mainGame.gameObject, type.ToString());
                item.BaseItemCount = 2;
                item.CoolTime = 5f;
                item.Duration = 3f;
            }
        }

        private static T child<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name);
            // worldPositionStays false keeps the new object's local transform as created instead
            // of adjusting it to the parent.
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
        }

        private static T prefab<T>(GameObject prefabs, string name) where T : Component => child<T>(prefabs, name);

        /// <summary>
        /// Gives each empty GameObject, component or asset field of a game component (and of its
        /// [Serializable] settings classes and arrays) a new child, or a blank asset, named after
        /// the field.
        /// </summary>
        private static void fill(Component component)
        {
            // Only components from the game's own assembly are filled; engine and UI components
            // such as Text or Image are left as they are.
            if (component.GetType().Assembly == typeof(DhRoot).Assembly)
            {
                fillFields(component, component.gameObject);
            }
        }

        private static void fillFields(object holder, GameObject owner)
        {
            foreach (var field in holder.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                var value = field.GetValue(holder);
                // For an array of engine objects, each null slot gets a new object named after the
                // field plus its index; the length stays the same, and a null array is skipped.
                if (value is Array array && typeof(Object).IsAssignableFrom(field.FieldType.GetElementType()))
                {
                    for (int i = 0; i < array.Length; i++)
                    {
                        array.SetValue(array.GetValue(i) ?? make(field.FieldType.GetElementType(), field.Name + i, owner), i);
                    }
                }
                else if (value == null && typeof(Object).IsAssignableFrom(field.FieldType))
                {
                    field.SetValue(holder, make(field.FieldType, field.Name, owner));
                }
                else if (value != null && field.FieldType.IsDefined(typeof(SerializableAttribute), false) && !(value is Object))
                {
                    fillFields(value, owner);
                }
            }
        }

        private static object make(Type type, string name, GameObject owner)
        {
            // Sprites, textures and clips are made bare and named, but not placed in the
            // hierarchy.
            if (type == typeof(Sprite) || type == typeof(Texture) || type == typeof(AudioClip))
            {
                var asset = (Object)Activator.CreateInstance(type);
                asset.name = name;
                return asset;
            }
            // Any other type that is neither a GameObject nor a component gets null, so such a
            // field stays empty.
            if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type))
            {
                return null;
            }
            var go = new GameObject(name);
            go.transform.SetParent(owner.transform, false);
            if (type == typeof(GameObject))
            {
                return go;
            }
            // Transform fields take the new child's own transform instead of adding a component.
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return go.transform;
            }
            var component = go.AddComponent(type);
            // A newly added game component is filled in turn, so nested components get their
            // fields before they are returned.
            fill(component);
            return component;
        }
    }
}
