/*
 * Making a second Game destroys the first one's lobby. The new game opens in the lobby with
 * looping lobby music, no login popup and grades 3 to 6 loaded.
 */
using Xunit;
using Zensator;
using Zensator.DinoHatchery;

namespace Tests
{
    [Collection("Game")]
    public class StartTests
    {
        [Fact]
        public void TheSceneStartsInTheLobbyWithItsMusicAndTheQuestions()
        {
            var first = new Game().Lobby;
            var game = new Game();

            // Unity's == treats a destroyed object as null, which Assert.Null would not see.
            Assert.True(first == null);
            Assert.Same(game.Lobby, JSceneManager.Instance.ActiveScene);
            Assert.True(game.Lobby.gameObject.activeSelf);
            Assert.False(game.Popups.Popup_Login.activeSelf);
            Assert.Equal(DhBase.LobbyBGMName, game.Music.clip.name);
            Assert.True(game.Music.loop);
            Assert.Equal(new[] { 3, 4, 5, 6 }, DhDataInfoManager.QuestionDatas.Keys);
            game.NoErrors();
        }
    }
}
