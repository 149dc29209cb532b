// The rules, branches and error paths the jobs rest on, grouped by part.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using Xunit;

namespace HbcuJam.Tests
{
    public class ShotRules
    {
        [Fact]
        public void ChargeCurve_SweetSpotIsFlat_UnderAndOverChargeFallOff()
        {
            // difficulty 3 adds nothing; 2 units out has no distance penalty
            Assert.Equal(0.85f, ShotAccuracy.GetAccuracy(0.6f, 2f, false, 3), 3);
            Assert.Equal(0.85f, ShotAccuracy.GetAccuracy(0.8f, 2f, false, 3), 3);
            Assert.Equal(0.525f, ShotAccuracy.GetAccuracy(0.3f, 2f, false, 3), 3);  // 0.20 -> 0.85 up to 60%
            Assert.Equal(0.20f, ShotAccuracy.GetAccuracy(0f, 2f, false, 3), 3);
            Assert.Equal(0.50f, ShotAccuracy.GetAccuracy(0.9f, 2f, false, 3), 3);   // 0.85 -> 0.15 past 80%
            Assert.Equal(0.15f, ShotAccuracy.GetAccuracy(1f, 2f, false, 3), 3);
        }

        [Fact]
        public void DistanceDifficultyAndFire_AddUp_ThenClamp()
        {
            Assert.Equal(0.85f, ShotAccuracy.GetAccuracy(0.7f, 3f, false, 3), 3);   // 3.0 is still close
            // Half a unit past 3 costs 0.05 and two units past costs 0.15.
            Assert.Equal(0.80f, ShotAccuracy.GetAccuracy(0.7f, 3.5f, false, 3), 3);
            Assert.Equal(0.70f, ShotAccuracy.GetAccuracy(0.7f, 5f, false, 3), 3);
            Assert.Equal(0.70f, ShotAccuracy.GetAccuracy(0.7f, 2f, false, 0), 3);   // easy -0.15
            Assert.Equal(0.90f, ShotAccuracy.GetAccuracy(0.7f, 2f, false, 1), 3);   // medium +0.05
            Assert.Equal(0.85f, ShotAccuracy.GetAccuracy(0.7f, 2f, false, -1), 3);  // human shot: none
            // 0.85 + 0.20 = 1.05, held at 1.
            Assert.Equal(1f, ShotAccuracy.GetAccuracy(0.7f, 2f, false, 2), 3);      // hard +0.20, clamped
            // Charge 0.3 gives 0.525, five units out takes 0.15 to leave 0.375, and the fire bonus
            // of 0.35 brings it to 0.725.
            Assert.Equal(0.725f, ShotAccuracy.GetAccuracy(0.3f, 5f, true, 3), 3);   // on fire +0.35
        }

        [Fact]
        public void ShouldScore_RollsAgainstTheSameAccuracy()
        {
            int made = 0;
            for (int i = 0; i < 400; i++)
                if (ShotAccuracy.ShouldScore(0.7f, 5f, false, -1)) made++;     // 0.70
            // 400 rolls at 0.70 should make 280, with a standard deviation near 9.2 (sqrt(400 ×
            // 0.7 × 0.3)); the ±40 band is over four deviations wide, so a correct roll almost
            // never falls outside it.
            Assert.InRange(made, 240, 320);
        }

        /// <summary>A made shot by an on-fire shooter (a sure make) from a floor spot: the points it scored.</summary>
        static int MadeShotFrom(float x, float y)
        {
            var gm = G.Court();
            foreach (var ai in G.All<TeamAIController>()) ai.enabled = false;
            var me = G.Man("Bison_P1");
            // Three makes in a row by one player put him on fire, and they also add 6 to team 1,
            // so the score is read only after them.
            for (int i = 0; i < 3; i++) gm.AddScore(1, 2, me.PlayerIndex);
            Assert.True(me.IsHeatMode);
            foreach (var p in G.All<PlayerController>())
                if (p.TeamIndex == 2) p.transform.position = new Vector3(-9f, -4f, 0f);
            var ball = G.One<BasketballController>();
            // The shooter is placed and handed the ball only after any inbound and pass have
            // finished, so neither can take the ball from him.
            Assert.True(G.Until(() => !gm.IsInbounding && ball.CurrentState != BasketballController.BallState.Passing, 6f));
            me.transform.position = new Vector3(x, y, 0f);
            ball.PickUp(me);
            me.GainBall();
            int before = gm.Team1Score;
            // A charge of 0.7 sits in the flat sweet spot of the curve.
            me.AIShoot(0.7f);
            Assert.True(G.Until(() => gm.Team1Score != before, 6f), $"shot from ({x},{y}) never scored");
            return gm.Team1Score - before;
        }

        [Fact]
        public void ThreePointArc_InsideScoresTwo_OutsideScoresThree()
        {
            Assert.Equal(2, MadeShotFrom(8f, -2.77f));
            Assert.Equal(3, MadeShotFrom(3.5f, -2.77f));
            Assert.Equal(3, MadeShotFrom(9.5f, -1.35f));   // far corner: the arc is foreshortened in depth
            Assert.Equal(3, MadeShotFrom(4.95f, -4.3f));   // near side: wider floor, measured undistorted
        }
    }

    public class ScoringRules
    {
        [Fact]
        public void HeatMode_SecondMakeHeatsUp_ThirdSetsOnFire_MissOrOpponentResets()
        {
            G.Boot("GameCourt");
            var gm = GameManager.Instance;
            int heating = -1, fire = -1, ended = -1;
            gm.OnHeatingUp += i => heating = i;
            gm.OnHeatModeActivated += i => fire = i;
            gm.OnHeatModeEnded += i => ended = i;

            gm.AddScore(1, 2, 0);
            gm.AddScore(1, 2, 1);                 // a teammate's make does not break the streak
            gm.AddScore(1, 2, 0);
            // Player 0 has two makes in a row; player 1's make between them does not count against
            // him.
            Assert.True(gm.IsHeatingUp(0));
            Assert.Equal(0, heating);
            gm.RecordMiss(0);                     // a miss starts the count again
            Assert.False(gm.IsHeatingUp(0));
            gm.AddScore(1, 2, 0);
            gm.AddScore(1, 2, 0);
            Assert.Equal(-1, fire);
            // The count restarted at the miss, so this is the third make since then.
            gm.AddScore(1, 2, 0, dunk: true);     // third in a row, a dunk: on fire with its own call
            Assert.True(gm.HeatMode[0]);
            Assert.Equal(0, fire);
            Assert.Contains("boomshaka", G.Log.ToString());
            gm.RecordMiss(0);                     // a miss does not put the fire out...
            Assert.True(gm.HeatMode[0]);
            gm.AddScore(2, 3, 2);                 // ...the other team scoring does
            Assert.False(gm.HeatMode[0]);
            Assert.Equal(0, ended);
            // Six makes of 2 points by team 1 give 12.
            Assert.Equal(12, gm.Team1Score);
            Assert.Equal(3, gm.Team2Score);
        }

        [Fact]
        public void Inbound_OtherTeamIsQueued_SameTeamDoubleFireDropped_DeadBallRuns()
        {
            var gm = G.Court();
            var ball = G.One<BasketballController>();
            Assert.True(G.Until(() => !gm.IsInbounding, 10f));

            gm.StartInbound(2);
            Assert.Equal(2, gm.InboundTeam);
            Assert.NotNull(gm.Inbounder);
            gm.StartInbound(1);                    // a live inbound is not interrupted...
            Assert.Equal(2, gm.InboundTeam);
            Assert.True(G.Until(() => gm.InboundTeam == 1, 10f));   // ...team 1's runs after it
            Assert.True(G.Until(() => !gm.IsInbounding, 10f));

            // This fires right after team 1's inbound has ended, and it must not start another.
            gm.StartInbound(1);                    // the same inbound fired again at once: dropped
            G.Run("wait 0.05");
            Assert.False(gm.IsInbounding);

            ball.ForceDunkScore(2, 2, false);      // team 2 scores right away: the dead ball goes to team 1 again
            Assert.True(G.Until(() => gm.InboundTeam == 1, 4f));
            G.NoExceptions();
        }

        [Fact]
        public void Possession_AlternatesEachQuarter_AndTheFourthEndsTheGame()
        {
            var gm = G.Court();
            Assert.Equal(1, gm.CurrentQuarter);
            Assert.Equal(1, gm.Possession);
            bool over = false;
            gm.OnGameEnd += (a, b) => over = true;
            for (int q = 2; q <= 4; q++)
            {
                // The team set here is never the one that gets the ball next: quarters 2 and 4 go
                // to team 2, quarter 3 to team 1.
                gm.SetPossession(q % 2 == 0 ? 1 : 2);   // whoever had it last, the quarter decides
                gm.EndQuarter();
                // The quarter changes between 2.9 and 3.2 seconds after EndQuarter, not before.
                G.Run("wait 2.9");
                Assert.Equal(q - 1, gm.CurrentQuarter);
                Assert.True(G.Until(() => gm.CurrentQuarter == q, 0.3f));
                Assert.Equal(q % 2 == 1 ? 1 : 2, gm.Possession);
                Assert.Equal(gm.QuarterDuration, gm.QuarterTimeRemaining, 1);
            }
            gm.EndQuarter();
            // After the fourth quarter the count stays at 4 and OnGameEnd fires instead.
            G.Run("wait 3.5");
            Assert.True(over);
            Assert.Equal(4, gm.CurrentQuarter);
        }
    }

    public class SettingsRules
    {
        [Fact]
        public void QuarterLength_OldSavedValueForcedTo3MinOnce_ThenKept()
        {
            string dir = G.NewDir();
            G.Boot("MainMenu", dir);
            PlayerPrefs.SetFloat("QuarterLength", 60f);     // saved by an older build
            PlayerPrefs.Save();
            // The same directory is used both times, so the saved 60 is read on the second boot.
            G.Boot("MainMenu", dir);
            Assert.Equal(180f, GameSession.QuarterLength);
            GameSession.QuarterLength = 60f;
            Assert.Equal(60f, GameSession.QuarterLength);
            G.Run("quit");
            G.Boot("MainMenu", dir);                        // next start: the player's choice stays
            Assert.Equal(60f, GameSession.QuarterLength);
        }

        [Fact]
        public void GameSettings_OldCpuToggleMigrates_UnlessANewModeIsSaved()
        {
            G.Boot("MainMenu");
            var s = new GameObject("GameSettings").AddComponent<GameSettings>();
            Assert.Equal(GameSettings.Mode.VsCPU, s.mode);    // nothing saved
            Assert.Equal(1, s.difficulty);
            PlayerPrefs.SetInt("CPUMode", 0);
            PlayerPrefs.SetInt("Difficulty", 2);
            s.LoadSavedSettings();
            Assert.Equal(GameSettings.Mode.Versus, s.mode);   // old "CPU off"
            Assert.Equal(2, s.difficulty);
            PlayerPrefs.SetInt("GameMode", (int)GameSettings.Mode.CoOp);
            s.LoadSavedSettings();
            Assert.Equal(GameSettings.Mode.CoOp, s.mode);     // the new pref wins
            PlayerPrefs.SetInt("GameMode", 9);
            s.LoadSavedSettings();
            // 9 is past the last mode, so it is held at CoOp, the highest.
            Assert.Equal(GameSettings.Mode.CoOp, s.mode);     // out of range: clamped
        }
    }

    public class InputRules
    {
        [Fact]
        public void PadInput_SeatsByFirstPress_IgnoresRestAndEchoes_FreesUnpluggedSeat()
        {
            G.Boot("TeamSelect");                       // it reads the pads every frame
            G.Run("pad 1", "pad 2", "wait 0.1");
            Assert.Equal(0, PadInput.Count);            // plugged in, untouched
            G.Run("padstick 2 0.4 0 0.1");
            // A push of 0.4 is too small to seat a pad, while a push of 0.9 later does seat one.
            Assert.Equal(0, PadInput.Count);            // a stick barely off rest
            G.Run("padpress 2 West");
            Assert.Equal("Pad2", PadInput.Name(1));     // first to press is player 1
            Assert.Null(PadInput.For(2));

            Gamepad pad1 = null;                        // pad 1 mirrors pad 2's press on the same frame
            foreach (var g in Gamepad.all) if (g.displayName == "Pad1") pad1 = g;
            // Both pads press West in the same frame, and pad 1 must not take seat 2 from a press
            // that echoes pad 2's.
            InputSystem.QueueStateEvent(pad1, new GamepadState().WithButton(GamepadButton.West));
            InputSystem.QueueStateEvent(PadInput.For(1), new GamepadState().WithButton(GamepadButton.West));
            G.Run("wait 0.05");
            Assert.Null(PadInput.For(2));
            // Both buttons are released before pad 1 is seated by its stick.
            InputSystem.QueueStateEvent(pad1, new GamepadState());
            InputSystem.QueueStateEvent(PadInput.For(1), new GamepadState());
            G.Run("wait 0.05", "padstick 1 0.9 0 0.1");
            Assert.Equal("Pad1", PadInput.Name(2));     // next is player 2

            G.Run("pad 3", "padpress 3 West");
            Assert.Equal(2, PadInput.Count);            // seats full
            G.Run("unpad 2", "wait 0.05");
            Assert.Null(PadInput.For(1));               // unplugged: seat freed, player 2 keeps his
            Assert.Equal("Pad1", PadInput.Name(2));
            // Pad 3 was refused while the seats were full and now takes the freed seat 1.
            G.Run("padpress 3 West");
            Assert.Equal("Pad3", PadInput.Name(1));
        }
    }

    public class TeamRules
    {
        [Fact]
        public void TeamSelect_OneTeamRoster_WarnsDisablesConfirmAndRefusesToStart()
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources", "TeamData");
            string solo = Path.Combine(dir, "Solo.asset");
            // Only this one team is then on the roster, so both sides hold the same team.
            File.Copy(Path.Combine(dir, "Howard_Bison.json"), solo, true);   // an asset wins over the JSON files
            // The copy is deleted afterwards so that later boots load the usual roster.
            try
            {
                G.Boot("TeamSelect");
                G.Run("pad 1", "wait 0.1");
                string screen = G.Screen();
                Assert.Contains("text DuplicateWarning: SAME TEAM", screen);
                Assert.DoesNotContain("button ConfirmButton", screen);
                G.Run("padpress 1 East", "wait 1");     // the pad's confirm bounces off too
                Assert.Equal("TeamSelect", G.Scene);
                Assert.Null(GameSession.Team1Data);
                Assert.Contains(": error", G.Log.ToString());
            }
            finally { File.Delete(solo); }
        }
    }
}
