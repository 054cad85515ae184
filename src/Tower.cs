/*
 * Models one column of blocks that sink together. Each frame, the summed block weight plus a
 * draining damage bonus sets one sink speed for every block, and blocks that have passed the dead
 * line are removed. A tower with no live blocks is dead. Shoot collects bullets from its shooting
 * blocks, Income counts its cash blocks, and intersects reports whether an enemy touches any
 * block.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.Linq;

namespace LD29
{
    class Tower
    {
        public List<Block> blocks;
        /// <summary>
        /// Holds pending damage from enemy contact. Update drains it over time and adds the drained
        /// amount as extra weight.
        /// </summary>
        float damage;
        public Tower()
        {
            blocks = new List<Block>();
            damage = 0;
        }
        public void Draw(SpriteBatch spriteBatch)
        {
            foreach (var block in blocks)
            {
                block.Draw(spriteBatch);
            }
        }
        public void Update(GameTime gameTime)
        {
            float weight = 0;
            float damageWeight = 0;
            if (damage > 0)
            {
                // Each 1/60 s, max(3, damage/200) is drained, capped at what remains, so damage
                // never goes negative. A fresh 5000 hit drains 25 at first, adding 25 to the
                // weight and sinking the tower far faster.
                damageWeight = (MathHelper.Max(3, damage / 200)) * (float) gameTime.ElapsedGameTime.TotalSeconds * 60;
                damage -= MathHelper.Min(damage, damageWeight);
            }
            
            foreach (var block in blocks)
            {
                weight += block.weight;
            }
            // Weight is scaled to frame time like sprite velocity. The drained damage is already
            // scaled and is added afterwards.
            weight *= (float)gameTime.ElapsedGameTime.TotalSeconds * 60;
            weight += damageWeight;
            //The larger the weight, the faster we sink. Avoid 0 or negatives
            foreach (var block in blocks)
            {
                // The speed is 0.005 * max(weight + 1, 1), so zero or negative weight sinks at the
                // minimum 0.005. For example, a base (-0.1) plus a gun (1) at 60 fps gives 0.005 *
                // 1.9 = 0.0095 pixels per frame.
                block.Update(gameTime, 0.005f * MathHelper.Max(weight + 1, 1));
            }
            // Blocks that Block.Update marked dead, below Y 380, are dropped here. A column that
            // loses all of its blocks becomes dead.
            blocks = blocks.Where(block => !block.dead).ToList();
        }

        /// <summary>
        /// Returns the smallest Y, which is the top of the highest block, or 800 when there are no
        /// blocks.
        /// </summary>
        internal float getMaxY()
        {
            float maxY = 800;
            foreach (var block in blocks)
            {
                if (block.location.Y < maxY)
                {
                    maxY = block.location.Y;
                }
            }
            return maxY;
        }

        /// <summary>
        /// True when no block is live, including when the list is empty.
        /// </summary>
        public bool dead
        {
            get
            {
                foreach (var block in blocks)
                {
                    if (!block.dead)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public void TakeDamage(float damage)
        {
            this.damage += damage;
        }

        public void Shoot(List<Enemy> enemies, List<Bullet> bullets, Texture2D bulletTexture)
        {
            foreach(var block in blocks)
            {
                // Only these three types call Block.Shoot. Bullets come back without a texture, so
                // they get the shared bullet texture here before joining Game1's list.
                if (block.type == "gun" || block.type == "range" || block.type == "multi")
                {
                    var blockBullets = block.Shoot(enemies);
                    foreach (var bullet in blockBullets)
                    {
                        bullet.texture = bulletTexture;
                        bullets.Add(bullet);
                    }
                }
            }
        }

        internal int Income()
        {
            int income = 0;
            foreach (var block in blocks)
            {
                if (block.type == "cash")
                {
                    // Each cash block earns 1 per once-per-second tick.
                    income += 1;
                }
            }
            return income;
        }

        /// <summary>
        /// True if the enemy's hitbox overlaps the hitbox of any block in this tower.
        /// </summary>
        internal bool intersects(Enemy e)
        {
            foreach (var block in blocks)
            {
                if (e.hitbox.Intersects(block.hitbox))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
