/*
 * Models an 8x8 projectile that moves by its velocity through Sprite.Update. Hit checks it against
 * every enemy, deals 5 damage to the first live enemy it overlaps, then marks itself dead so Game1
 * drops it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace LD29
{
    class Bullet:Sprite
    {
        int damage;
        public Bullet(Vector2 location, Vector2 direction)
        {
            this.location = location;
            this.velocity = direction;
            this.height = 8;
            this.width = 8;
            this.hitbox = new Rectangle(Convert.ToInt32(location.X), Convert.ToInt32(location.Y), width, height);
            this.damage = 5;
        }
        /// <summary>
        /// Once the bullet has hit, its dead flag blocks every later enemy in the loop, so it
        /// damages at most one. The return value is the damage dealt (0 or 5), which Game1 adds to
        /// the score. An enemy with 15 health dies on the third hit.
        /// </summary>
        internal int Hit(List<Enemy> enemies)
        {
            int hits = 0;
            foreach (var enemy in enemies)
            {
                if (!this.dead && !enemy.dead)
                {
                    if (this.hitbox.Intersects(enemy.hitbox))
                    {
                        this.dead = true;
                        enemy.health -= this.damage;
                        hits += this.damage;
                        if (enemy.health <= 0)
                        {
                            enemy.dead = true;
                        }
                    }
                }
            }
            return hits;
        }
    }
}
