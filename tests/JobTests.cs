// One test per job of the game: the host's scene builders load the scene, frames are stepped,
// input is given with the host's commands (the README's table), and the result is read from the game.
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace HbcuJam.Tests
{
    /// <summary>
    /// Seventeen xUnit facts. Each one boots the game afresh through G.Boot or G.Court, drives it
    /// with host command lines or direct calls, and reads the result back from scene objects, game
    /// statics and the log captured since that boot. The harness turns off parallel runs, so each
    /// fact has the static engine to itself from its boot to its end.
    /// </summary>
    public class Jobs
    {
        /// <summary>
        /// Finds the player under keyboard control by the PlayerKeyboardInput whose useWASD
        /// matches. First throws if none matches. In a VS CPU game only the WASD input exists (J04
        /// asserts a single one), so Human(false) would throw there.
        /// </summary>
        static PlayerController Human(bool wasd = true) =>
            G.All<PlayerKeyboardInput>().First(k => k.useWASD == wasd).GetComponent<PlayerController>();

        /// <summary>
        /// Places p at (x, y), then calls both the ball's PickUp and the player's GainBall. A test
        /// can then start a possession at a chosen spot without playing for the ball. The move
        /// comes before the pickup.
        /// </summary>
        static void GiveBall(PlayerController p, float x, float y)
        {
            p.transform.position = new Vector3(x, y, 0f);
            G.One<BasketballController>().PickUp(p);
            p.GainBall();
        }

        // The CPU sits this one out: AI off, team 2 parked by the left hoop.
        static void NoCpu()
        {
            // Turns off every TeamAIController, which includes the AI of the human's own teammate.
            // It then parks all of team 2 at (-9, -4) on the far left. No CPU player then moves,
            // steals or blocks while a test measures walking, shooting or scoring near x 0 to 9.
            foreach (var ai in G.All<TeamAIController>()) ai.enabled = false;
            foreach (var p in G.All<PlayerController>())
                if (p.TeamIndex == 2) p.transform.position = new Vector3(-9f, -4f, 0f);
        }

        /// <summary>
        /// The splash fades in, holds, and then goes to MainMenu. A second boot on the same folder
        /// then skips quality detection.
        /// </summary>
        [Fact]
        public void J01_BootAndSplash()
        {
            // Both boots get this folder, so the second boot reads the PlayerPrefs the first one
            // wrote, as a restart of the game would.
            string dir = G.NewDir();
            G.Boot("Splash", dir);
            var group = GameObject.Find("SplashCanvas").GetComponent<CanvasGroup>();
            G.Run("wait 0.25");
            // At 0.25 s into the fade the alpha must fall between 0.3 and 0.7, so the fade is
            // neither done nor still at zero.
            Assert.InRange(group.alpha, 0.3f, 0.7f);                  // fading in
            G.Run("wait 3");
            Assert.Equal("Splash", G.Scene);                          // holding
            Assert.Contains("[Audio] SplashScreen: crowd_cheer", G.Log.ToString());
            // Until allows at most 2 s of 60-frame steps, 120 frames, on top of the 3.25 s already
            // waited.
            Assert.True(G.Until(() => G.Scene == "MainMenu", 2f));
            Assert.Equal(2, QualitySettings.GetQualityLevel());        // 16 GB, tier 3: High
            // Boot swaps in a new StringWriter, so the "Auto-detected" check below sees only the
            // second run's log.
            G.Run("quit");

            G.Boot("Splash", dir);                                    // next start, prefs kept
            // The 0.6 s limit is far below the first run's 3.25 s hold. This shows that a kept
            // pref shortens the splash.
            Assert.True(G.Until(() => G.Scene == "MainMenu", 0.6f));
            Assert.Equal(2, QualitySettings.GetQualityLevel());
            Assert.DoesNotContain("Auto-detected", G.Log.ToString());
            // If the second low call applied its factor again, the width would fall from 1440 to
            // 1080; 1440 is 1920 × 0.75 applied once.
            DevicePerformanceDetector.SetQuality(0);                  // low twice: 75% of the full size once
            DevicePerformanceDetector.SetQuality(0);
            Assert.Equal(1440, Screen.width);
            DevicePerformanceDetector.SetQuality(2);                  // and the full size back
            Assert.Equal(1920, Screen.width);
            G.NoExceptions();
        }

        /// <summary>
        /// Settings changes show at once, Escape backs out one layer at a time, and every choice
        /// survives a restart on the same folder.
        /// </summary>
        [Fact]
        public void J02_Settings()
        {
            string dir = G.NewDir();
            G.Boot("MainMenu", dir);
            G.Run("click SettingsButton", "wait 0.1");
            Assert.Equal("Settings", G.Scene);
            // The slider set to 0.35 must show as "35%" in its label and also in the screen dump's
            // slider line.
            G.Run("slide MusicSlider 0.35");
            Assert.Equal("35%", G.Text("MusicValueText"));
            Assert.Contains("slider MusicSlider: 0.35", G.Screen());
            // Quarter1 sets a 60 s quarter, TwoPlayer sets Versus mode and Legend sets difficulty
            // 2. Each button is clicked once, so each becomes the selected one of its group.
            G.Run("click Quarter1Button", "click TwoPlayerButton", "click LegendButton");
            Assert.Equal(60f, GameSession.QuarterLength);
            // The selected colour is read from Quarter1Button. Quarter3 is not selected and must
            // differ; TwoPlayer is selected and must match. After the reboot the same colour is
            // checked on LegendButton.
            Color on = GameObject.Find("Quarter1Button").GetComponent<Image>().color;
            Assert.NotEqual(on, GameObject.Find("Quarter3Button").GetComponent<Image>().color);
            Assert.Equal(on, GameObject.Find("TwoPlayerButton").GetComponent<Image>().color);
            Assert.Equal(GameSettings.Mode.Versus, GameSettings.Instance.mode);
            Assert.Equal(2, GameSettings.Instance.difficulty);
            Assert.Contains("button PrivacyLink", G.Screen());

            G.Run("click ControlsButton");
            Assert.True(ControlsPanel.IsOpen);
            // The order is needed. The first Escape closes only the controls panel and the scene
            // stays Settings. Only the second Escape goes back to MainMenu.
            G.Run("press Escape", "wait 0.1");
            Assert.False(ControlsPanel.IsOpen);
            Assert.Equal("Settings", G.Scene);                        // Esc closed only the panel
            G.Run("press Escape", "wait 0.1");
            Assert.Equal("MainMenu", G.Scene);
            G.Run("quit");

            // Booting straight into Settings on the same folder shows the volume, mode, difficulty
            // and quarter length read back from prefs.
            G.Boot("Settings", dir);                                  // saved for the next start
            G.Run("wait 0.1");
            Assert.Equal("35%", G.Text("MusicValueText"));
            Assert.Equal(GameSettings.Mode.Versus, GameSettings.Instance.mode);
            Assert.Equal(on, GameObject.Find("LegendButton").GetComponent<Image>().color);
            Assert.Equal(60f, GameSession.QuarterLength);
            G.NoExceptions();
        }

        [Fact]
        public void J03_TeamSelect()
        {
            G.Boot("MainMenu");
            G.Run("click PlayButton", "wait 0.1");
            Assert.Equal("TeamSelect", G.Scene);
            // Each arrow steps its panel through the schools and skips the school the other panel
            // holds.
            G.Run("click P1RightArrow");                               // skips the right panel's Tigers
            Assert.Equal("Hampton University", G.Text("P1SchoolName"));
            G.Run("click P2RightArrow", "click P2RightArrow");         // Tigers, (Pirates taken), Bison, Bears
            Assert.Equal("Bears", G.Text("P2Nickname"));
            Assert.Equal("Trey Dawson", G.Text("P2Player2Name"));
            Assert.Equal("SHOOTER", G.Text("P2Player2Archetype"));
            Assert.Equal(10f, GameObject.Find("P2P2ThreePoint").GetComponent<Slider>().value);
            Assert.Equal(new Color(0f, 0.404f, 0.694f, 1f), GameObject.Find("P1ColorPrimary").GetComponent<Image>().color);
            // GameObject.Find returns null for a missing or inactive object. With the ?? false,
            // both cases count as the warning being hidden.
            Assert.False(GameObject.Find("DuplicateWarning")?.activeInHierarchy ?? false);

            // Tab, a click on the badge and pad West each advance the mode label one step: to 2P
            // VERSUS, then to 2P CO-OP, then back to VS CPU.
            G.Run("press Tab");
            Assert.Equal("2P VERSUS  (Y)", G.Text("CPUBadgeLabel"));
            G.Run("click CPUBadge");
            Assert.Equal("2P CO-OP  (Y)", G.Text("CPUBadgeLabel"));
            // "pad 1" connects pad 1 before its button press. The first pad used becomes player
            // 1's, which the readout then shows.
            G.Run("pad 1", "padpress 1 West");                         // pad West: back round to VS CPU
            Assert.Equal("VS CPU  (Y)", G.Text("CPUBadgeLabel"));
            Assert.Equal("P1: Pad1", G.Text("PadReadout"));

            // Legend sets difficulty 2 and Confirm loads the court. The session then carries P1's
            // Hampton pick as Pirates and P2's as Bears.
            G.Run("click LegendButton", "click ConfirmButton");
            Assert.True(G.Until(() => G.Scene == "GameCourt", 3f));
            Assert.Equal("Pirates", GameSession.Team1Data.schoolNickname);
            Assert.Equal("Bears", GameSession.Team2Data.schoolNickname);
            Assert.Equal(2, GameSession.Difficulty);
            G.NoExceptions();
        }

        [Fact]
        public void J04_CourtStartAndTipOff()
        {
            // With no team picked, the default teams fill the court: two players per team, named
            // Team_P1 and Team_P2. Sorting makes the name check independent of the order objects
            // are found.
            var gm = G.Court();                                        // no team picked: Bison vs Rattlers
            Assert.Equal(new[] { "Bison_P1", "Bison_P2", "Rattlers_P1", "Rattlers_P2" },
                G.All<PlayerController>().Select(p => p.name).OrderBy(n => n));
            Assert.Contains("[TipOff]", G.Log.ToString());
            Assert.NotNull(G.One<BasketballController>().Holder);       // one side won the tip
            Assert.Equal(4, G.All<PlayerArrowIndicator>().Length);
            Assert.Equal(new Color(1f, 0.84f, 0f), Human().transform.Find("PlayerArrow").GetComponent<SpriteRenderer>().color);
            // Counts the screen-dump lines that start "sprite Shadow_<team>_P<n>", which must be
            // exactly one shadow for each of the four players.
            Assert.Equal(4, G.Screen().Split('\n').Count(l => Regex.IsMatch(l, @"^sprite Shadow_(Bison|Rattlers)_P\d")));
            foreach (var p in G.All<PlayerController>().Where(p => p.TeamIndex == 2))   // VS CPU: team 2 is the CPU's
                Assert.True(p.isAIControlled && p.GetComponent<TeamAIController>().enabled);
            Assert.Single(G.All<PlayerKeyboardInput>());                // player 1 on WASD, no arrow-key player
            Assert.True(Human().IsActivePlayer);
            Assert.Equal("HOWARD", G.Text("Team1NameText"));
            Assert.Equal("FAMU", G.Text("Team2NameText"));
            // TipOff returns as soon as the clock is free, so one second later the remaining time
            // must already be lower.
            float left = gm.QuarterTimeRemaining;
            G.Run("wait 1");
            Assert.True(gm.QuarterTimeRemaining < left);
            G.NoExceptions();
        }

        [Fact]
        public void J05_KeyboardPlay()
        {
            G.Court();
            NoCpu();
            var me = Human();
            // Starts at x -3. After half a second of D, walked is the distance moved right, and it
            // must exceed 1.5 units.
            me.transform.position = new Vector3(-3f, -2.8f, 0f);
            G.Run("hold D 0.5");
            float walked = me.transform.position.x + 3f;
            Assert.True(walked > 1.5f, $"walked {walked}");
            G.Run("hold A+LeftShift 0.5");                             // turbo: faster, drains stamina
            // The turbo run goes left from -3 + walked, so ran is that start minus the new x. For
            // example, if walked is 2, the run starts at -1 and must end left of -3.4 to beat 2 ×
            // 1.2 = 2.4.
            float ran = -3f + walked - me.transform.position.x;
            Assert.True(ran > walked * 1.2f, $"turbo {ran} vs {walked}");
            float tired = me.Stamina;
            Assert.True(tired < 95f);
            G.Run("wait 2");
            Assert.True(me.Stamina > tired);                           // refills
            // Holding W for 2 s must stop at the top edge, y -1.3, within 0.01. J09 clamps the
            // ball to the same top row.
            G.Run("hold W 2");
            Assert.True(me.transform.position.y <= -1.3f + 0.01f);   // kept on the court

            // After the pass and 0.6 s, Human() finds the keyboard input on the receiver, so
            // control has moved. Q must bring it back to the passer.
            GiveBall(me, 0f, -2.8f);
            G.Run("press G");                                          // pass
            Assert.Equal(BasketballController.BallState.Passing, G.One<BasketballController>().CurrentState);
            G.Run("wait 0.6");
            Assert.NotSame(me, Human());                               // control follows the ball
            G.Run("press Q");                                          // switch back
            Assert.Same(me, Human());
            Assert.True(me.IsActivePlayer);
            // Alpha2 starts a charged shot while holding the ball. Once the ball is in flight and
            // 0.5 s later, the same key only makes the player jump.
            GiveBall(me, 2f, -2.8f);
            G.Run("press Alpha2");                                     // with the ball: a jump shot
            Assert.True(me.IsChargingShot);
            Assert.True(G.Until(() => G.One<BasketballController>().CurrentState == BasketballController.BallState.InFlight, 1.5f));
            G.Run("wait 0.5", "press Alpha2");                         // without it: a jump
            Assert.True(me.IsJumping);
            G.Run("press F");
            Assert.Contains("[Audio] GameSfx: steal_swipe", G.Log.ToString());
            G.NoExceptions();
        }

        [Fact]
        public void J06_GamepadPlay()
        {
            var gm = G.Court();
            NoCpu();
            // Waits for the tip-off's inbound to finish before moving the player, so the stick
            // test starts in open play.
            Assert.True(G.Until(() => !gm.IsInbounding, 8f));
            var me = Human();
            me.transform.position = new Vector3(0f, -2.8f, 0f);
            // Pushes pad 1's stick fully left for 0.5 s. From x 0 the player must pass x -1, and
            // pad 1 must report its name as "Pad1".
            G.Run("pad 1", "padstick 1 -1 0 0.5");                     // the first pad used is player 1's
            Assert.Equal("Pad1", PadInput.Name(1));
            Assert.True(me.transform.position.x < -1f, $"x {me.transform.position.x}");
            GiveBall(me, 2f, -2.8f);
            // South is held for 0.5 s, so the ball is in flight only after the release.
            G.Run("padhold 1 South 0.5");                              // charge while held, shoot on release
            Assert.Equal(BasketballController.BallState.InFlight, G.One<BasketballController>().CurrentState);
            // Reads the charge from the first "shoots from ..., charge N" log line, the only shot
            // so far in this test. The invariant culture makes the "." parse in any locale. A 0.5
            // s hold must give a charge between 0.35 and 0.65.
            float charge = float.Parse(Regex.Match(G.Log.ToString(), @"shoots from .*, charge ([\d.]+)").Groups[1].Value,
                System.Globalization.CultureInfo.InvariantCulture);
            Assert.InRange(charge, 0.35f, 0.65f);

            // Runs the built host as a child process with -padselftest in its own temp folder,
            // feeding "wait 120" on stdin. The test needs the PASS line and exit code 0. G.Host
            // kills the process and fails the test after its 120 s default.
            var (code, output) = G.Host("-padselftest", "wait 120\n", G.NewDir());
            Assert.Contains("[PadTest] RESULT: PASS", output);
            Assert.Equal(0, code);
        }

        [Fact]
        public void J07_TouchPlay()
        {
            G.Court(mobile: true);
            NoCpu();
            Assert.NotNull(GameObject.Find("TouchControlsCanvas"));
            var me = Human();
            me.transform.position = new Vector3(0f, -2.8f, 0f);
            // One finger goes down at (300, 300) and is dragged to (500, 300) over 0.6 s. The
            // player, starting at x 0, must end past x 1.
            G.Run("touch 300 300 0.6 500 300");                        // thumb down, then drag right
            float dragged = me.transform.position.x;
            Assert.True(dragged > 1f, $"x {dragged}");
            // Reads a touch control's world position, so the touch commands below hit the
            // on-screen buttons wherever the layout puts them. In the command, "+" starts a second
            // touch at the same time as the first.
            Vector2 Pad(string n) => GameObject.Find(n).transform.position;
            me.transform.position = new Vector3(0f, -2.8f, 0f);        // the same drag, a second finger on TURBO
            G.Run($"touch 300 300 0.6 500 300 + {Pad("TURBO").x} {Pad("TURBO").y} 0.6");
            // Uses the same factor of 1.2 as the keyboard turbo check in J05, measured against the
            // drag without turbo.
            Assert.True(me.transform.position.x > dragged * 1.2f, $"turbo x {me.transform.position.x} vs {dragged}");

            GiveBall(me, 0f, -2.8f);
            G.Run($"touch {Pad("PASS").x} {Pad("PASS").y} 0.1");
            Assert.Equal(BasketballController.BallState.Passing, G.One<BasketballController>().CurrentState);
            // The button named "II" pauses the game. A tap at (960, 540) must then unpause it.
            G.Run($"touch {Pad("II").x} {Pad("II").y} 0.1");
            Assert.True(PauseMenu.IsPaused);
            G.Run("touch 960 540 0.1");                                // a tap resumes
            Assert.False(PauseMenu.IsPaused);
            G.NoExceptions();
        }

        [Fact]
        public void J08_CpuOpponentsAndAiTeammates()
        {
            // Runs up to 90 s of real play with the CPU on and the human idle. It watches the AI
            // teammate's movement, whether the CPU holds the ball and whether the CPU shoots.
            var gm = G.Court();
            var mate = G.All<PlayerController>().First(p => p.TeamIndex == 1 && !p.IsActivePlayer);
            Vector3 last = mate.transform.position;
            float aiRan = 0f;                                          // his steps while the AI runs him
            bool cpuHadBall = false, cpuShotOrScored = false;
            G.Until(() =>
            {
                // Frame steps of 0.5 units or more are left out, so sudden jumps in position do
                // not count as running. Steps are only added while the teammate is AI-controlled.
                float step = (mate.transform.position - last).magnitude;
                if (mate.isAIControlled && step < 0.5f) aiRan += step;
                last = mate.transform.position;
                var h = G.One<BasketballController>().Holder;
                // Only counts the CPU holding the ball outside an inbound, so a CPU throw-in alone
                // does not pass the check.
                cpuHadBall |= h != null && h.TeamIndex == 2 && !gm.IsInbounding;
                // A CPU score or a log line "Rattlers_P<n> shoots" counts, so a missed CPU shot is
                // enough.
                cpuShotOrScored |= gm.Team2Score > 0 || Regex.IsMatch(G.Log.ToString(), @"Rattlers_P\d shoots");
                return cpuHadBall && cpuShotOrScored;
            }, 90f);
            Assert.True(cpuHadBall, "CPU never got the ball");
            Assert.True(cpuShotOrScored, "CPU never shot");
            Assert.True(aiRan > 1f, $"the AI teammate ran {aiRan}");
            // Exactly one enabled team-1 AI must exist, the human's teammate. The human's own
            // controller must not be run by AI.
            Assert.Single(G.All<TeamAIController>(), a => a.enabled && a.GetComponent<PlayerController>().TeamIndex == 1);
            G.NoExceptions();
        }

        [Fact]
        public void J09_ScoringRules()
        {
            var gm = G.Court();
            NoCpu();
            var me = Human();
            var ball = G.One<BasketballController>();
            Assert.True(G.Until(() => !gm.IsInbounding, 5f));
            // At (9, -2.77), next to the right rim, Alpha3 dunks. The dunk must give team 1
            // exactly 2 points and count one dunk.
            GiveBall(me, 9f, -2.77f);
            G.Run("press Alpha3");                                     // dunk near the rim: 2
            Assert.True(G.Until(() => gm.Team1Score > 0, 3f));
            Assert.Equal(2, gm.Team1Score);
            Assert.Equal(1, gm.TotalDunks);
            // After the basket, team 2, the team scored on, becomes the inbounding team.
            Assert.True(G.Until(() => gm.InboundTeam == 2, 4f));       // the conceding team inbounds
            var inbounder = gm.Inbounder;
            float farthest = 0f;
            // Follows the inbounder's largest x until the inbound ends. It must pass
            // HalfWidthAt(-2.77), the court's half width at that row, which means the throw-in was
            // taken from outside the court.
            Assert.True(G.Until(() =>
            {
                farthest = Mathf.Max(farthest, inbounder.transform.position.x);
                return !gm.IsInbounding;
            }, 8f));
            Assert.True(farthest > PlayerController.HalfWidthAt(-2.77f), $"inbounder stayed in at {farthest}");
            // The inbound pass must reach a team-2 player other than the inbounder within 2 s.
            Assert.True(G.Until(() => ball.Holder != null && ball.Holder.TeamIndex == 2 && ball.Holder != inbounder, 2f));

            GiveBall(me, 0f, -2.8f);                                   // a ball thrown off the court comes back
            // Shoots toward x 40, far past the court. After landing and 0.2 s, the ball must be in
            // a hand or inside the court. Its y is clamped to the court rows -4.37 to -1.3 before
            // HalfWidthAt is used; a ball at y -5 is checked against the width at -4.37.
            ball.Shoot(new Vector2(40f, -2f), 0.7f, true);
            Assert.True(G.Until(() => ball.CurrentState != BasketballController.BallState.InFlight, 3f));
            G.Run("wait 0.2");
            Vector3 at = ball.transform.position;
            Assert.True(ball.Holder != null || Mathf.Abs(at.x) < PlayerController.HalfWidthAt(Mathf.Clamp(at.y, -4.37f, -1.3f)),
                $"ball at {at}, {ball.CurrentState}");                 // back in play: on the floor or in a hand

            int team2 = gm.Team2Score;                                 // a team-2 dunk after a weak, long shot
            // A shot with zero charge followed at once by a team-2 dunk must put the ball left of
            // centre, at team 2's basket. It must also add exactly 2 to team 2's score.
            ball.Shoot(new Vector2(40f, -2f), 0f, true);
            ball.StartDunk(2, 2, false);
            Assert.True(ball.transform.position.x < 0f);               // at its own, left basket
            Assert.True(G.Until(() => gm.Team2Score == team2 + 2, 2f));
            G.NoExceptions();
        }

        [Fact]
        public void J10_QuartersClockAndGameEnd()
        {
            string dir = G.NewDir();
            G.Boot("MainMenu", dir);
            _ = GameSession.QuarterLength;
            // The 60 s quarter is stored in this folder's prefs by the first boot. Court(dir: dir)
            // boots again on it, and the game must read back 60.
            GameSession.QuarterLength = 60f;
            G.Run("quit");
            var gm = G.Court(dir: dir);
            Assert.Equal(60f, gm.QuarterDuration);
            int t1 = -1, t2 = -1, quarters = 1;
            bool heldDuringInbound = false;
            // The handlers record the final scores and the last quarter number reported. quarters
            // starts at 1, so a game that never ends a quarter fails the 4 check.
            gm.OnGameEnd += (a, b) => { t1 = a; t2 = b; };
            gm.OnQuarterEnd += q => quarters = q;
            // Steps frames one at a time, up to 600 × 60 = 36000 frames, or 600 s of play. This
            // covers four 60 s quarters plus stoppages. Stepping directly lets each frame compare
            // the clock before and after.
            for (int i = 0; i < 600 * 60 && G.Scene != "GameOver"; i++)
            {
                float before = gm.QuarterTimeRemaining;
                bool inbound = gm.IsInbounding && gm.IsQuarterActive;
                EngineHost.Step();
                // A frame counts as held only if an active inbound was on both before and after it
                // and the clock did not change.
                if (inbound && gm.IsInbounding) heldDuringInbound |= gm.QuarterTimeRemaining == before;
            }
            Assert.Equal("GameOver", G.Scene);
            G.Run("wait 0.1");
            Assert.Equal(4, quarters);
            Assert.True(heldDuringInbound);                            // the clock waits out inbounds
            Assert.Contains("[Audio] GameSfx: buzzer", G.Log.ToString());
            // The GameOver scene must show the same scores that OnGameEnd reported.
            Assert.Equal(t1.ToString(), G.Text("Team1ScoreText"));
            Assert.Equal(t2.ToString(), G.Text("Team2ScoreText"));
            Assert.Equal("HOWARD UNIVERSITY", G.Text("Team1NameText").ToUpper());
            G.NoExceptions();
        }

        [Fact]
        public void J11_HudAndScoreboard()
        {
            G.Boot("GameCourt");
            // Boots without TipOff, so the difficulty flash shown at the start can be caught. With
            // fresh prefs it must read VARSITY.
            Assert.True(G.Until(() => G.Text("DifficultyFlash") == "DIFFICULTY: VARSITY", 3f));
            var gm = G.TipOff();
            var screen = G.Screen();
            foreach (var s in new[] { "text Team1NameText: HOWARD", "text Team2NickText: RATTLERS", "text QuarterText: 1ST QTR",
                                      "text TopPlayerName1: JALEN BROOKS", "text TopPlayerName4: DARNELL RAY", "sprite Clock", "sprite Team1Score" })
                Assert.Contains(s, screen);
            Assert.NotNull(G.One<LedWallDisplay>());
            G.Run("wait 2");
            // The new folder gives the default quarter. From 3:00, two seconds of play read 2:58.
            Assert.Equal("2:58", G.Text("ClockText"));
            // Three AddScore(1, 2, 0) calls give team 1 2 points each, for 6. The same three
            // scores bring up "HE'S ON FIRE!" and a "+2" floating text.
            for (int i = 0; i < 3; i++) gm.AddScore(1, 2, 0);
            G.Run("wait 0.1");
            Assert.Equal("6", G.Text("Team1ScoreText"));
            Assert.Equal("HE'S ON FIRE!", G.Text("AnnouncerText"));
            Assert.Contains("text FloatingText: +2", G.Screen());
            G.NoExceptions();
        }

        [Fact]
        public void J12_BigPlaysAndEffects()
        {
            var gm = G.Court();
            NoCpu();
            var me = Human();
            var them = G.Man("Rattlers_P1");
            GiveBall(them, 0f, -2.8f);                                 // steal: STOLEN!
            me.transform.position = new Vector3(-0.6f, -2.8f, 0f);
            Assert.True(G.Until(() =>
            {
                // Every 40th frame the rival is put back at (0, -2.8) beside the human and F goes
                // down. On all other frames F is up, so each try is a fresh press. Twenty seconds
                // gives up to 30 tries.
                if (Time.frameCount % 40 == 0) { them.transform.position = new Vector3(0f, -2.8f, 0f); EngineHost.SetKey(KeyCode.F, true); }
                else EngineHost.SetKey(KeyCode.F, false);
                return gm.TotalSteals > 0;
            }, 20f), "no steal");
            Assert.True(G.Until(() => G.Text("StolenText") == "STOLEN!", 1f));
            // The steal must also fill team 1's band boost meter.
            Assert.True(BandBoostManager.Instance.GetMeter(1) > 0f);

            var cam = Camera.main.transform;
            // The camera's z is kept so the check after the dunk shows the shake left no offset.
            float z = cam.position.z;
            GiveBall(me, 9f, -2.77f);                                  // dunk: slow motion, then BOOM!
            G.Run("press Alpha3");
            bool slowMo = false, boom = false;
            G.Until(() =>
            {
                // Slow motion is sampled on every frame, since it ends before the dunk's aftermath
                // does.
                slowMo |= Time.timeScale < 1f;
                boom |= G.Text("BoomText") == "BOOM!";
                return boom && gm.TotalDunks == 1;
            }, 4f);
            Assert.Equal(1, gm.TotalDunks);
            Assert.True(slowMo);
            Assert.True(G.Until(() => Time.timeScale == 1f, 4f));      // real time again
            Assert.True(boom, "no BOOM! slam text after the dunk");
            G.Run("wait 3");
            Assert.Equal(z, cam.position.z);                           // the dunk's shake leaves the camera where it was

            Assert.True(G.Until(() => !gm.IsInbounding, 8f));
            GiveBall(me, 2f, -2.8f);                                   // a shot zooms out, and back in once it is over
            G.Run("press Alpha2");
            Assert.True(G.Until(() => G.One<BasketballController>().CurrentState == BasketballController.BallState.InFlight, 1.5f));
            Assert.True(G.Until(() => G.One<BasketballController>().CurrentState != BasketballController.BallState.InFlight, 4f));
            G.Run("wait 3");
            // Three seconds after the shot lands, the camera's size must be back at 3.6, checked
            // to 2 decimals.
            Assert.Equal(3.6f, Camera.main.orthographicSize, 2);

            GiveBall(me, 9f, -2.77f);                                  // a dunk stuffed in the air: no big play, camera back
            them.DunkContestSkill = 0f;
            // The rival stands at x 9.3, next to the dunker, and jumps after the dunk starts. A
            // "stuffs" log line must follow, with no slow motion and no camera shake left over.
            them.transform.position = new Vector3(9.3f, -2.77f, 0f);
            G.Run("press Alpha3");
            them.DunkContestSkill = 1f;
            them.Jump();
            Assert.True(G.Until(() => G.Log.ToString().Contains("stuffs"), 4f));
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(Vector3.zero, cam.localPosition);

            var bpd = BigPlayDirector.Instance;                        // the shot clock buzzer cuts a dunk's slow motion short
            // Starts a dunk's slow motion directly, then fires the shot-clock buzzer. Time scale,
            // zoom and camera offset must all be back to normal at once, without waiting any
            // frames.
            bpd.PlayDunkSequence(me, Color.white);
            G.Run("wait 0.1");
            Assert.True(Time.timeScale < 1f);
            bpd.PlayShotClockBuzzer();
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(3.6f, Camera.main.orthographicSize, 2);
            Assert.Equal(Vector3.zero, cam.localPosition);
            // After the buzzer, a new dunk sequence must not stop the possession change: after 0.5
            // s, Possession must differ from the value saved here.
            int poss = gm.Possession;
            bpd.PlayDunkSequence(me, Color.white);                     // a dunk mid-buzzer leaves it its switch
            G.Run("wait 0.5");
            Assert.NotEqual(poss, gm.Possession);
            G.NoExceptions();
        }

        [Fact]
        public void J13_PlayerAnimation()
        {
            G.Court();
            NoCpu();
            var bison = Human();
            // The Bison player has a SkeletonAnimation child and no SpriteSheetAnimator. Its
            // skeleton asset must switch to Bison_run while D is held and back to Bison_idle after
            // release.
            var spine = bison.GetComponentInChildren<Spine.Unity.SkeletonAnimation>();
            Assert.NotNull(spine);                                     // Bison: no sheet, the Spine tier
            Assert.Null(bison.GetComponent<SpriteSheetAnimator>());
            EngineHost.SetKey(KeyCode.D, true);
            G.Run("wait 0.3");
            Assert.Equal("Bison_run", spine.skeletonDataAsset.name);
            EngineHost.SetKey(KeyCode.D, false);
            G.Run("wait 0.3");
            Assert.Equal("Bison_idle", spine.skeletonDataAsset.name);
            // The Rattlers use SpriteSheetAnimator with the "Rattlers" set instead. A renderer
            // named SpriteSheetRenderer must have a sprite, and a skin tone line must be logged.
            var sheet = G.Man("Rattlers_P1").GetComponent<SpriteSheetAnimator>();
            Assert.Equal("Rattlers", sheet.animSet.name);              // Rattlers: their sprite sheet
            Assert.NotNull(GameObject.Find("SpriteSheetRenderer").GetComponent<SpriteRenderer>().sprite);
            Assert.Contains("[SpriteSheet] Rattlers_P1: skin tone", G.Log.ToString());
            G.NoExceptions();
        }

        [Fact]
        public void J14_Audio()
        {
            string dir = G.NewDir();
            G.Boot("MainMenu", dir);
            GameSession.MusicVolume = 0.5f;
            // Goes to Settings and back. The log must hold exactly one MainMenuTheme start, so the
            // menu music was not restarted by the trip.
            G.Run("wait 0.1", "click SettingsButton", "wait 1", "press Escape", "wait 1");   // there and back: no restart
            Assert.Equal("MainMenu", G.Scene);
            Assert.Single(Regex.Matches(G.Log.ToString(), @"\[Audio\] AudioManager: MainMenuTheme"));
            var am = AudioManager.Instance;                            // fight songs crossfade on the music pair A, B
            var pair = am.GetComponents<AudioSource>();
            // Team data comes from the TeamData text assets in Resources. The first two records
            // supply two fight songs.
            var teams = Resources.LoadAll<TextAsset>("TeamData").Select(t => TeamDataLoader.LoadFromJson(t.text)).ToArray();
            am.PlayFightSong(teams[0]);
            G.Run("wait 2");
            // The menu song starts and a fight song replaces it. After 0.5 s source 0 must still
            // hold MainMenuTheme, fading out under the fight song.
            am.PlayMainMenuMusic();                                    // back at the menu after one crossfade
            am.PlayFightSong(teams[1]);
            G.Run("wait 0.5");
            Assert.Equal("MainMenuTheme", pair[0].clip.name);          // the menu song fades out under it
            am.StopMusic();                                            // a crossfade cut short stops both songs
            G.Run("wait 2");
            Assert.False(pair[0].isPlaying || pair[1].isPlaying);

            // Loads the court directly with MusicVolume 0.5. The game music must play at 0.45 ×
            // 0.5 = 0.225, checked to 3 decimals.
            UnityEngine.SceneManagement.SceneManager.LoadScene("GameCourt");
            var gm = G.TipOff();
            var music = GameObject.Find("GameMusic").GetComponent<AudioSource>();
            Assert.True(music.isPlaying);
            Assert.Equal(0.45f * 0.5f, music.volume, 3);
            // Two team-1 baskets and an EndQuarter must log the game music, the whistle,
            // heating_up and the buzzer. After 2 s the quarter music must have stopped.
            gm.AddScore(1, 2, 0);
            gm.AddScore(1, 2, 0);
            gm.EndQuarter();
            string log = G.Log.ToString();
            foreach (var s in new[] { "[Audio] GameMusic: ", "[Audio] GameSfx: ref_whistle", "[Audio] GameSfx: heating_up", "[Audio] GameSfx: buzzer" })
                Assert.Contains(s, log);
            G.Run("wait 2");
            Assert.False(music.isPlaying);                             // quarter music stops at the buzzer
            // A third basket puts the team on fire and starts source 4. EndGame must stop it
            // within a second.
            gm.AddScore(1, 2, 0);                                      // on fire when the game ends: its beat stops with it
            Assert.True(pair[4].isPlaying);
            gm.EndGame();
            G.Run("wait 1");
            Assert.False(pair[4].isPlaying);
            G.NoExceptions();
        }

        [Fact]
        public void J15_GameOver()
        {
            G.Boot("MainMenu");
            // The two team files are read from the build's output folder. The same objects are
            // used for both GameOver loads, so Assert.Same can check that Run It Back keeps them.
            var bison = TeamDataLoader.LoadFromJson(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "Resources/TeamData/Howard_Bison.json")));
            var rattlers = TeamDataLoader.LoadFromJson(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "Resources/TeamData/FAMU_Rattlers.json")));
            // Fills the session with a fixed result and loads GameOver. It is called twice because
            // Run It Back zeroes the scores.
            void Over()
            {
                GameSession.Team1Data = bison; GameSession.Team2Data = rattlers;
                GameSession.FinalScoreTeam1 = 14; GameSession.FinalScoreTeam2 = 21;
                GameSession.TopScorerName = "Malik Owens"; GameSession.TopScorerPoints = 9;
                GameSession.TotalDunks = 3; GameSession.TimesOnFire = 1;
                UnityEngine.SceneManagement.SceneManager.LoadScene("GameOver");
                G.Run("wait 1");
            }
            Over();
            var winner = GameObject.Find("WinnerText").GetComponent<Text>();
            // 14 to 21 makes team 2 the winner. The winner line must use team 2's upper-cased
            // school name and its primary colour.
            Assert.Equal("FLORIDA A&M UNIVERSITY WINS!", winner.text);
            Assert.Equal(rattlers.primaryColor, winner.color);
            var screen = G.Screen();
            foreach (var s in new[] { "Team1ScoreText: 14", "Team2ScoreText: 21", "TopScorerText: TOP SCORER: Malik Owens (9 pts)",
                                      "TotalDunksText: DUNKS: 3", "TimesOnFireText: ON FIRE: 1x" })
                Assert.Contains("text " + s, screen);
            Assert.True(G.All<ParticleSystem>().All(p => p.isPlaying));

            // Run It Back must go to the court with the same team object and a zeroed score. Main
            // Menu must clear team 1's data.
            G.Run("click RunItBackButton", "wait 0.1");
            Assert.Equal("GameCourt", G.Scene);
            Assert.Same(bison, GameSession.Team1Data);
            Assert.Equal(0, GameSession.FinalScoreTeam2);
            Over();
            G.Run("click MainMenuButton", "wait 0.1");
            Assert.Equal("MainMenu", G.Scene);
            Assert.Null(GameSession.Team1Data);
            G.NoExceptions();
        }

        [Fact]
        public void J16_Pause()
        {
            var gm = G.Court();
            // While paused, holding D for a second must change neither the clock nor the player's
            // position.
            G.Run("press Escape");
            Assert.True(PauseMenu.IsPaused);
            Assert.Contains("text Label: PAUSED", G.Screen());
            float clock = gm.QuarterTimeRemaining;
            var me = Human();
            Vector3 at = me.transform.position;
            G.Run("hold D 1");
            Assert.Equal(clock, gm.QuarterTimeRemaining);              // clock and players stand still
            Assert.Equal(at, me.transform.position);
            G.Run("press Escape", "wait 1");
            Assert.False(PauseMenu.IsPaused);
            Assert.True(gm.QuarterTimeRemaining < clock);
            // Sets slow motion before pausing. Pausing and resuming must give back 0.3, not 1.
            Time.timeScale = 0.3f;                                     // paused in slow motion: resumes in it
            G.Run("press Escape", "press Escape");
            Assert.Equal(0.3f, Time.timeScale);
            G.NoExceptions();
        }

        [Fact]
        public void J17_Screenshots()
        {
            string dir = G.NewDir();
            // Runs the host with -shot TeamSelect shot.txt -shotnext 1 2 in a temp folder. The
            // dump is written to shot.txt in that folder. Its school names match J03's one P1 step
            // and two P2 steps.
            var (code, _) = G.Host("-shot TeamSelect shot.txt -shotnext 1 2", "wait 10\n", dir);
            Assert.Equal(0, code);
            string shot = File.ReadAllText(Path.Combine(dir, "shot.txt"));
            Assert.StartsWith("scene TeamSelect", shot);
            Assert.Contains("text P1SchoolName: Hampton University", shot);
            Assert.Contains("text P2SchoolName: Morgan State University", shot);
        }
    }
}
