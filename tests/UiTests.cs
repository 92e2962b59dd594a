/*
 * Checks how opening panels through UIControlManager affects the game state kept by GameFrameWork.
 * JumpToPanel returns a panel handle that stacks over the one before it, and RollBack closes a
 * panel and shows the previous one again. Shop and Task pause the game, while the Warning panel
 * leaves the game state as it was.
 */
using DaldeTro;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class UiTests
    {
        [Fact]
        public void Panels_from_Rank_on_pause_the_game_and_RollBack_returns_and_resumes()
        {
            if (Sandbox.Enter(this)) return;
            GameHost host = Play.Start();
            UIControlManager ui = Singleton<UIControlManager>.Instance;
            GameFrameWork game = MonoSingleton<GameFrameWork>.Instance;
            // The state is saved first, so the test can check that it is restored once the last
            // panel closes.
            GameState before = game.GetGameState();

            IPanelControl shop = ui.JumpToPanel(PanelType.Shop);
            Assert.StartsWith("Shop(Clone)", host.Execute("show Shop"));
            Assert.Equal(GameState.Pause, game.GetGameState());

            IPanelControl task = ui.JumpToPanel(PanelType.Task);
            Assert.True(task.IsVisible());
            Assert.False(shop.IsVisible());

            // Closing Task shows Shop again, and the game stays paused because a pausing panel is
            // still open.
            ui.RollBack(task);
            Assert.True(shop.IsVisible());
            Assert.Equal(GameState.Pause, game.GetGameState());

            ui.RollBack(shop);
            // With both panels closed the state is back to what it was, and no Shop object remains
            // active.
            Assert.Equal(before, game.GetGameState());
            Assert.StartsWith("show: no active object", host.Execute("show Shop"));
        }

        [Fact]
        public void Panels_below_Rank_leave_the_game_running()
        {
            if (Sandbox.Enter(this)) return;
            Play.Start();
            GameFrameWork game = MonoSingleton<GameFrameWork>.Instance;
            GameState before = game.GetGameState();

            // The panel is opened with an extra argument of 2, and the game state stays the same.
            Singleton<UIControlManager>.Instance.JumpToPanel(PanelType.Warning, 2);

            Assert.Equal(before, game.GetGameState());
        }
    }
}
