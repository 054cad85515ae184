/*
 * Drives the real game through GameProbe, one scripted run per test. Each script lambda receives
 * the frame number after every update, can move or click the pointer and read or overwrite Game1's
 * private fields by name, and returns false to end the run. Assertions inside the script run
 * mid-game; those after Play read the final fields or the Screen captured by the last requested
 * Draw. GameProbe.Click acts at start, start+5 and start+10, so tests space their clicks fifteen
 * frames apart and assert at frames chosen to fall before or after a press.
 */
using LD29;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xunit;

namespace SinkingTower.Tests
{
    /// <summary>One test a job, each through a real Game1 in the X display.</summary>
    public class GameTests
    {
        /// <summary>
        /// Colours compared against the captured back buffer: brown is expected at (40, 520) in the
        /// shop strip, and pink must be absent at (490, 520) after a refused selection.
        /// </summary>
        static readonly Color brown = new Color(139, 69, 19), pink = new Color(255, 105, 180);

        /// <summary>
        /// Reads the private towers array itself, so changes a test makes to its blocks reach the
        /// game's next update.
        /// </summary>
        static Tower[] Towers(GameProbe g)
        {
            return g.Get<Tower[]>("towers");
        }

        [Fact]
        public void StartOpensTheWindowWithShopTowersAndMusic()
        {
            var game = GameProbe.Play(g => frame =>
            {
                if (frame == 1)
                {
                    Assert.Equal("Sinking tower", g.Window.Title);
                    Assert.Equal(800, g.GraphicsDevice.PresentationParameters.BackBufferWidth);
                    Assert.Equal(600, g.GraphicsDevice.PresentationParameters.BackBufferHeight);
                    Assert.Equal(50, g.Get<int>("money"));
                    Assert.Equal(0f, g.Get<float>("score"));
                    Assert.Equal(new[] { "base", "gun", "multi", "range", "cash", "lift", "cash" }, g.Get<List<Button>>("buttons").Select(b => b.name));
                    var towers = Towers(g);
                    // The ten towers stand 40 apart, from X 200 to 560, each on a base block; the
                    // first starts with a gun and the last with a balloon and a cash block.
                    Assert.Equal(Enumerable.Range(0, 10).Select(i => 200f + 40 * i), towers.Select(t => t.blocks[0].location.X));
                    Assert.All(towers, t => Assert.Equal("base", t.blocks[0].type));
                    Assert.Equal(new[] { "base", "gun" }, towers[0].blocks.Select(b => b.type));
                    Assert.Equal(new[] { "base", "balloon", "cash" }, towers[9].blocks.Select(b => b.type));
                    Assert.Equal(MediaState.Playing, MediaPlayer.State);
                    Assert.True(MediaPlayer.IsRepeating);
                    // The capture happens in the Draw after this update, and the run ends at frame
                    // 5, so the Pixel check below reads this frame.
                    g.CaptureNext = true;
                }
                return frame < 5;
            });
            Assert.Equal(brown, game.Pixel(40, 520));
        }

        [Fact]
        public void EscapeQuits()
        {
            var game = GameProbe.Play(g => frame =>
            {
                if (frame == 10)
                {
                    Mouse.SetPosition(400, 300);
                    // Escape is held from here, and the run must end on its own within 20 frames;
                    // Play releases the key afterwards so the next test starts without it.
                    GameProbe.Xdo("keydown Escape");
                }
                return true;
            });
            Assert.InRange(game.Frames, 11, 30);
        }

        [Fact]
        public void ShopSelectsAffordableEntriesOnly()
        {
            var game = GameProbe.Play(g => frame =>
            {
                // The first click moves to (220, 520) at frame 5 and presses at 10; by frame 9 the
                // hover highlights the third entry, multi, and by frame 15 multi is selected at
                // cost 25.
                g.Click(frame, 5, 220, 520);
                // The second click presses at frame 25 on another entry, yet at frame 31 multi is
                // still selected; that frame's capture replaces the one from frame 15, so the
                // final pixels come from frame 31.
                g.Click(frame, 20, 490, 520);
                if (frame == 9)
                {
                    Assert.True(g.Get<List<Button>>("buttons")[2].isHighlighted);
                }
                if (frame == 15 || frame == 31)
                {
                    Assert.Equal("multi", g.Get<string>("selectedName"));
                    Assert.Equal(25, g.Get<int>("selectedCost"));
                    Assert.Equal(2f, g.Get<float>("selectedWeight"));
                    Assert.Same(g.Get<Texture2D>("multiTexture"), g.Get<Texture2D>("selectedTexture"));
                    g.CaptureNext = true;
                }
                return frame < 31;
            });
            Assert.Equal(brown, game.Pixel(40, 520));
            Assert.NotEqual(pink, game.Pixel(490, 520));
        }

        [Fact]
        public void BuildStacksOnTheTopBlockAndCharges()
        {
            GameProbe.Play(g => frame =>
            {
                var towers = Towers(g);
                // Clicks fifteen frames apart: on the first tower's column at y 200, below it at y
                // 400, left of every tower, on the third tower after it is emptied at frame 46,
                // and on the first tower again once money is cut to 5.
                g.Click(frame, 5, 230, 200);
                g.Click(frame, 20, 230, 400);
                g.Click(frame, 35, 180, 200);
                g.Click(frame, 50, 310, 200);
                g.Click(frame, 65, 230, 200);
                switch (frame)
                {
                    case 9:
                        // The hover colour is SpringGreen where a build is allowed and Pink where
                        // it is not, both at 60% alpha; x 180 lies left of the first tower at 200.
                        Assert.Equal(Color.SpringGreen * .6f, g.Call("getTowerColor", towers, 230));
                        Assert.Equal(Color.Pink * .6f, g.Call("getTowerColor", towers, 180));
                        break;
                    case 15:
                        // The gun goes on top as the third block, 40 above the one beneath it, and
                        // 10 is charged, so 50 becomes 40.
                        var added = towers[0].blocks[2];
                        Assert.Equal("gun", added.type);
                        Assert.Equal(200, added.location.X);
                        Assert.Equal(towers[0].blocks[1].location.Y - 40, added.location.Y, 3);
                        Assert.Equal(40, g.Get<int>("money"));
                        break;
                    case 46:
                        towers[2].blocks.Clear();
                        break;
                    case 64:
                        g.Set("money", 5);
                        break;
                    case 75:
                        Assert.Equal(Color.Pink * .6f, g.Call("getTowerColor", towers, 230));
                        break;
                }
                // Counts must stay 3, 1, 1 and money 40, so the clicks below the tower and left of
                // it add nothing. From frame 60 the third tower reads 0: building on an emptied
                // tower adds nothing. At 75 the last click finds 5 money, under the gun's cost of
                // 10, and changes nothing.
                if (frame == 30 || frame == 45 || frame == 60 || frame == 75)
                {
                    Assert.Equal(new[] { 3, 1, frame < 50 ? 1 : 0 }, towers.Take(3).Select(t => t.blocks.Count));
                    Assert.Equal(frame == 75 ? 5 : 40, g.Get<int>("money"));
                }
                return frame < 75;
            });
        }

        [Fact]
        public void TowersSinkByTheirWeight()
        {
            float[] start = null;
            GameProbe.Play(g => frame =>
            {
                var tops = Towers(g).Select(t => t.blocks[0].location.Y).ToArray();
                if (frame == 30)
                {
                    start = tops;
                }
                if (frame == 60)
                {
                    // Over 30 frames each tower sinks 0.005 a frame times a factor of one plus its
                    // weight, never below 1: 1.9 for the first tower, and 1 for the second and for
                    // the last.
                    Assert.Equal(30 * 0.005f * 1.9f, tops[0] - start[0], 3);
                    Assert.Equal(30 * 0.005f, tops[1] - start[1], 3);
                    Assert.Equal(30 * 0.005f, tops[9] - start[9], 3);
                }
                return frame < 60;
            });
        }

        [Fact]
        public void EnemyTouchingATowerDiesAndDamagesIt()
        {
            Enemy touching = null, far = null;
            GameProbe.Play(g => frame =>
            {
                var enemies = g.Get<List<Enemy>>("enemies");
                if (frame == 5)
                {
                    // The first enemy, at X 185, overlaps the first tower and is gone after one
                    // update; the far one only moves 0.5, and the tower takes 5000 damage.
                    touching = new Enemy(g.Get<Texture2D>("tank"), new Vector2(185, 340));
                    far = new Enemy(g.Get<Texture2D>("tank"), new Vector2(0, 100));
                    enemies.Add(touching);
                    enemies.Add(far);
                }
                if (frame == 6)
                {
                    Assert.Equal(new[] { far }, enemies);
                    Assert.Equal(0.5f, far.location.X, 3);
                    Assert.Equal(5000f, typeof(Tower).GetField("damage", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Towers(g)[0]));
                }
                return frame < 6;
            });
            Assert.True(touching.dead);
        }

        [Fact]
        public void GunShootsTheNearEnemyForFivePoints()
        {
            Enemy target = null;
            bool textured = true;
            var game = GameProbe.Play(g => frame =>
            {
                if (frame == 1)
                {
                    // A still target next to the first tower's gun. The run lasts until the score
                    // changes, and the checks after it require one 5-point hit that leaves 10
                    // health and no bullet behind.
                    target = new Enemy(g.Get<Texture2D>("ufoTexture"), new Vector2(230, 200)) { velocity = Vector2.Zero };
                    g.Get<List<Enemy>>("enemies").Add(target);
                }
                // Checked on every frame, because bullets are removed once they hit.
                textured &= g.Get<List<Bullet>>("bullets").All(b => b.texture == g.Get<Texture2D>("bulletTexture"));
                return g.Get<float>("score") == 0;
            });
            Assert.Equal(5f, game.Get<float>("score"));
            Assert.Equal(10, target.health);
            Assert.Empty(game.Get<List<Bullet>>("bullets"));
            Assert.True(textured);
        }

        [Fact]
        public void CashBlockPaysOncePerSecond()
        {
            // 130 frames are just over two seconds at 60 frames a second, so the single cash
            // block, on the last tower, pays twice: money goes from 50 to 52.
            var game = GameProbe.Play(g => frame => frame < 130);
            Assert.Equal(52, game.Get<int>("money"));
        }

        [Fact]
        public void GameOverStopsTheWorldAndClicks()
        {
            Enemy enemy = null;
            float enemyX = 0;
            var game = GameProbe.Play(g => frame =>
            {
                var towers = Towers(g);
                if (frame == 5)
                {
                    enemy = new Enemy(g.Get<Texture2D>("ufoTexture"), new Vector2(100, 100));
                    g.Get<List<Enemy>>("enemies").Add(enemy);
                    // With every tower emptied the game is over by the next update. From then on
                    // the enemy stays where it was, and the click on the multi entry at frame 10
                    // changes neither the gun selection nor the 50 money.
                    foreach (var tower in towers)
                    {
                        tower.blocks.Clear();
                    }
                }
                if (frame == 6)
                {
                    Assert.True(g.Get<bool>("gameOver"));
                    enemyX = enemy.location.X;
                }
                g.Click(frame, 10, 220, 520);
                g.CaptureNext |= frame == 20;
                return frame < 25;
            });
            Assert.Equal(50, game.Get<int>("money"));
            Assert.Equal("gun", game.Get<string>("selectedName"));
            Assert.Equal(enemyX, enemy.location.X);
            // At least one dark pixel, with R+G+B under 150, must appear in the 80 by 20 area from
            // (300, 100) of the frame 20 capture.
            Assert.Contains(Enumerable.Range(300, 80).SelectMany(x => Enumerable.Range(100, 20).Select(y => game.Pixel(x, y))), c => c.R + c.G + c.B < 150);
        }
    }
}
