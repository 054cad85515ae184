/*
 * Tests the game's model classes without a window or textures: blocks get a null texture, towers
 * are built from lists of blocks, and each Update receives one sixtieth of a second. The sink rule
 * is measured as the change in the bottom block's Y over one update, and private members are
 * reached by reflection. These figures account for those that GameTests expect from a running
 * game.
 */
using LD29;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xunit;

namespace SinkingTower.Tests
{
    /// <summary>The rules that the jobs rest on, in the towers, blocks, bullets and spawners.</summary>
    public class RuleTests
    {
        static readonly GameTime frame = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0));

        /// <summary>
        /// A block of the given type and weight at (x, y), by default (200, 100), with no texture.
        /// </summary>
        static Block At(string type, float weight, float y = 100, float x = 200)
        {
            return new Block(null, new Vector2(x, y), type, weight);
        }

        static Tower TowerOf(params Block[] blocks)
        {
            var tower = new Tower();
            tower.blocks.AddRange(blocks);
            return tower;
        }

        /// <summary>
        /// Returns how far the bottom block moved down in one update.
        /// </summary>
        static float SinkOneFrame(Tower tower)
        {
            float before = tower.blocks[0].location.Y;
            tower.Update(frame);
            return tower.blocks[0].location.Y - before;
        }

        [Fact]
        public void SinkSpeedFollowsWeightAndDamageButLiftNeverRaises()
        {
            // A lone gun of weight 3 sinks 0.005 × (3 + 1). A tower whose weights sum to -5.1
            // still sinks 0.005, so negative weight never lifts it.
            Assert.Equal(0.005f * 4, SinkOneFrame(TowerOf(At("gun", 3))), 4);
            Assert.Equal(0.005f, SinkOneFrame(TowerOf(At("lift", -5), At("base", -0.1f))), 4);
            var hit = TowerOf(At("base", 0));
            hit.TakeDamage(5000);
            // Damage adds damage / 200 to the factor and wears off by that much each frame: 5000
            // gives 25, then 4975 / 200 on the next frame.
            Assert.Equal(0.005f * (25 + 1), SinkOneFrame(hit), 4);
            Assert.Equal(0.005f * (4975 / 200f + 1), SinkOneFrame(hit), 4);
            var grazed = TowerOf(At("base", 0));
            for (int round = 0; round < 2; round++)
            {
                // A damage of 4 adds 3 to the factor for two frames and then nothing; the second
                // round repeats the same three frames.
                grazed.TakeDamage(4);
                Assert.Equal(0.005f * (3 + 1), SinkOneFrame(grazed), 4);
                Assert.Equal(0.005f * (3 + 1), SinkOneFrame(grazed), 4);
                Assert.Equal(0.005f, SinkOneFrame(grazed), 4);
            }
        }

        [Fact]
        public void BlocksFadeThenDiePastTheGroundAndLeaveTheTower()
        {
            var deadness = typeof(Block).GetMethod("deadness", BindingFlags.NonPublic | BindingFlags.Instance);
            // Deadness is 1 at Y 359 and 0.5 at Y 370.
            Assert.Equal(1f, deadness.Invoke(At("base", 0, 359), null));
            Assert.Equal(0.5f, deadness.Invoke(At("base", 0, 370), null));
            // With a total weight of 3 the stack sinks 0.02 in one frame, carrying the cash block
            // from 379.99 past 380. It dies, loses its weight and leaves the tower, which lives on
            // with its gun.
            var sinking = At("cash", 2, 379.99f);
            var tower = TowerOf(sinking, At("gun", 1, 339.99f));
            tower.Update(frame);
            Assert.True(sinking.dead);
            Assert.Equal(0f, sinking.weight);
            Assert.Equal(new[] { "gun" }, tower.blocks.Select(b => b.type));
            Assert.False(tower.dead);
            // A tower whose only block crosses 380 dies with it: 379.999 plus the minimum 0.005.
            var last = TowerOf(At("base", -0.1f, 379.999f));
            last.Update(frame);
            Assert.True(last.dead);
        }

        [Fact]
        public void IncomeCountsCashBlocksAndContactNeedsOverlap()
        {
            var tower = TowerOf(At("cash", 4, 300), At("lift", -5, 260), At("balloon", -5, 220), At("cash", 1, 180), At("gun", 1, 140));
            // Only the two cash blocks count towards income. An enemy at X 185 overlaps the tower
            // at X 200, but one at 180 does not.
            Assert.Equal(2, tower.Income());
            Assert.True(tower.intersects(new Enemy(null, new Vector2(185, 300))));
            Assert.False(tower.intersects(new Enemy(null, new Vector2(180, 300))));
        }

        [Fact]
        public void GunAndRangeAimAtTheNearestEnemyInsideTheirRange()
        {
            var near = new Enemy(null, new Vector2(300, 100));
            var far = new Enemy(null, new Vector2(200, 350));
            // The gun at (200, 100) fires from (220, 120) at the nearer enemy at speed 2. It
            // ignores the far enemy at (200, 350), even when that enemy is the only target.
            var shot = Assert.Single(At("gun", 1).Shoot(new List<Enemy> { far, near }));
            Assert.Equal(new Vector2(220, 120), shot.location);
            Assert.Equal(Vector2.Normalize(near.location - shot.location) * 2, shot.velocity);
            Assert.Empty(At("gun", 1).Shoot(new List<Enemy> { far }));
            Assert.Empty(At("gun", 1).Shoot(new List<Enemy>()));
            // A range block reaches the far enemy and fires at speed 4, but it does not reach one
            // at (800, 100).
            Assert.Equal(4, Assert.Single(At("range", 2).Shoot(new List<Enemy> { far })).velocity.Length(), 4);
            Assert.Empty(At("range", 2).Shoot(new List<Enemy> { new Enemy(null, new Vector2(800, 100)) }));
        }

        [Fact]
        public void MultiFiresSevenWaysAndOtherBlocksNothing()
        {
            // Multi fires even with no enemy present: seven distinct directions, each at speed 2,
            // none straight down.
            var shots = At("multi", 2).Shoot(new List<Enemy>());
            Assert.Equal(7, shots.Select(b => b.velocity).Distinct().Count());
            Assert.All(shots, b => Assert.Equal(2, b.velocity.Length(), 4));
            Assert.DoesNotContain(shots, b => b.velocity.X == 0 && b.velocity.Y > 0);
            var near = new List<Enemy> { new Enemy(null, new Vector2(210, 100)) };
            Assert.All(new[] { "base", "cash", "lift", "balloon" }, type => Assert.Empty(At(type, 1).Shoot(near)));
            var bullets = new List<Bullet>();
            // A tower fires with each of its blocks: 1 bullet from the gun, 7 from multi and none
            // from cash.
            TowerOf(At("gun", 1), At("multi", 2, 60), At("cash", 4, 20)).Shoot(near, bullets, null);
            Assert.Equal(8, bullets.Count);
        }

        [Fact]
        public void BulletHurtsOneLivingEnemyAndKillsAtZero()
        {
            var corpse = new Enemy(null, new Vector2(100, 100)) { dead = true };
            var weak = new Enemy(null, new Vector2(100, 100)) { health = 5 };
            var other = new Enemy(null, new Vector2(100, 100));
            var bullet = new Bullet(new Vector2(105, 105), Vector2.Zero);
            // The bullet skips the dead enemy, takes 5 from the first living one (killing it at
            // zero) and returns 5; the third enemy is untouched. A spent bullet, or one not
            // touching any enemy, returns 0.
            Assert.Equal(5, bullet.Hit(new List<Enemy> { corpse, weak, other }));
            Assert.True(bullet.dead);
            Assert.True(weak.dead);
            Assert.Equal(15, other.health);
            Assert.Equal(15, corpse.health);
            Assert.Equal(0, bullet.Hit(new List<Enemy> { other }));
            Assert.Equal(0, new Bullet(new Vector2(200, 200), Vector2.Zero).Hit(new List<Enemy> { other }));
        }

        [Fact]
        public void SpawnersSendOneEnemyAnIntervalFromTheirStart()
        {
            var tanks = new Spawner(2, 5, "tank", null);
            var ufos = new Spawner(0.5f, 0, "ufo", null);
            var spawnedAt = new List<int>();
            var air = new List<Enemy>();
            for (int k = 1; k <= 300; k++)
            {
                // Tank updates come every 0.5 s. The first tank appears at k 13 (6.5 s), then one
                // every 2 s, each at (0, 360).
                var time = new GameTime(TimeSpan.FromSeconds(k * 0.5), TimeSpan.FromSeconds(0.5));
                var sent = tanks.Update(time);
                Assert.All(sent, tank => Assert.Equal(new Vector2(0, 360), tank.location));
                spawnedAt.AddRange(sent.Select(tank => k));
                // Ufo updates come every 0.75 s, longer than their 0.5 s interval, yet the 300
                // updates send 300 ufos in all, at varied heights between 10 and 309.
                air.AddRange(ufos.Update(new GameTime(TimeSpan.FromSeconds(k * 0.75), TimeSpan.FromSeconds(0.75))));
            }
            Assert.Equal(new[] { 13, 17, 21 }, spawnedAt.Take(3));
            Assert.Equal(300, air.Count);
            Assert.All(air, ufo => Assert.InRange(ufo.location.Y, 10, 309));
            Assert.True(air.Select(ufo => ufo.location.Y).Distinct().Count() > 1);
        }
    }
}
