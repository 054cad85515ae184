/*
 * Models one 40x40 tower piece. Each frame it sinks by a speed its Tower passes in. It fades out
 * between Y 360 and 380, and below 380 it drops its weight to zero and is marked dead, so the
 * Tower removes it. Blocks of type "gun" or "range" fire one aimed bullet at the nearest enemy
 * within their range. Blocks of type "multi" fire seven bullets in fixed directions. Shoot returns
 * bullets without a texture, and Tower.Shoot sets one.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LD29
{
    class Block :Sprite
    {
        /// <summary>
        /// Fading starts at this Y. At fullDeadLine (380) the block is fully transparent and counts
        /// as dead.
        /// </summary>
        const int deadLine = 360;
        const int fullDeadLine = deadLine + 20;

        /// <summary>
        /// The unscaled weight is kept so that weight can be recomputed as a fraction of it.
        /// </summary>
        public float originalWeight;
        public float weight;
        public string type;
        public int range;
        /// <summary>
        /// Multiplies the aimed bullet's unit direction. The multi volley uses a fixed 2 and
        /// ignores this field.
        /// </summary>
        private int speed;

        public Block(Texture2D texture, Vector2 location, string name, float weight)
        {
            this.texture = texture;
            this.location = location;
            this.originalWeight = weight;
            this.weight = this.originalWeight;
            this.dead = false;
            this.type = name;
            this.height = 40;
            this.width = 40;
            this.hitbox = new Rectangle(Convert.ToInt32(location.X), Convert.ToInt32(location.Y), this.width, this.height);
            // Only "gun" and "range" read range and speed when shooting. The default values matter
            // only for other types.
            switch (name)
            {
                case "gun":
                    this.range = 200;
                    this.speed = 2;
                    break;
                case "range":
                    this.range = 600;
                    this.speed = 4;
                    break;
                default:
                    this.range = 0;
                    this.speed = 2;
                    break;
            }
        }

        /// <summary>
        /// Hides Sprite.Draw, so it runs only through a Block-typed reference, such as Tower's
        /// List&lt;Block&gt;. Unlike Sprite.Draw, it also draws dead blocks, tinted by deadness().
        /// </summary>
        public new void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(this.texture, this.location, Color.White * deadness());
        }

        /// <summary>
        /// Returns an opacity that falls linearly from 1 at Y 360 to 0 at Y 380. For example, at Y
        /// 370: x = 10, fadeRange = 20, so 1 - 10/20 = 0.5.
        /// </summary>
        private float deadness()
        {
            if (location.Y < deadLine)
            {
                return 1.0f;
            }
            if (location.Y > fullDeadLine)
            {
                return .0f;
            }
            float fadeRange = fullDeadLine - deadLine;
            float x = location.Y - deadLine;
            return (1.0f - x / fadeRange);
        }

        public void Update(GameTime gameTime, float sinkSpeed)
        {
            //Move down.
            this.location.Y += sinkSpeed ;
            //Determine if we are in the "dead" zone.
            //Reduce our weight once deep enough
            if (location.Y > fullDeadLine)
            {
                // This branch runs only when Y > fullDeadLine, where deadness() returns 0. The
                // weight therefore becomes 0, and the block no longer adds to the tower's sink
                // speed.
                this.weight = originalWeight * deadness();
                if (!this.dead)
                {
                    if (location.Y >= fullDeadLine)
                    {
                        this.dead = true;
                    }
                }
            }
            // Only Y changes here, but both hitbox coordinates are resynced from the rounded
            // location.
            hitbox.X = Convert.ToInt32(location.X);
            hitbox.Y = Convert.ToInt32(location.Y);
        }

        /// <summary>
        /// Returns a new list of bullets, or an empty one when the type does not shoot or no enemy
        /// is in range.
        /// </summary>
        internal List<Bullet> Shoot(List<Enemy> enemies)
        {
            List<Bullet> bullets = new List<Bullet>();
            if (type == "gun" || type == "range")
            {
                if (enemies.Count > 0)
                {
                    // Distance is measured from the block's top-left corner. First then picks the
                    // first enemy whose distance equals the minimum, so a tie goes to the earlier
                    // list entry.
                    var minDistance = enemies.Min(enemy => Vector2.Distance(enemy.location, this.location));
                    if (minDistance < range)
                    {
                        Enemy target = enemies.First(enemy => Vector2.Distance(enemy.location, this.location) == minDistance);
                        // The aim starts from the block's centre (offset 20,20), the same point
                        // the bullet spawns from.
                        Vector2 direction = Vector2.Normalize(target.location - (this.location + new Vector2(20, 20)));
                        // Velocity is in pixels per 1/60 s, as Sprite.Update scales it. A gun
                        // bullet moves 2 pixels and a range bullet 4.
                        bullets.Add(new Bullet(this.location + new Vector2(20, 20), direction * speed));
                    }
                }
            }
            else if (type == "multi")
            {
                // Seven normalized directions at speed 2: left, the four diagonals and straight
                // up. Straight down is the only one of the eight left out.
                bullets.Add(new Bullet(this.location + new Vector2(20, 20), Vector2.Normalize(new Vector2(-1, 0)) * 2));
                bullets.Add(new Bullet(this.location + new Vector2(20, 20), Vector2.Normalize(new Vector2(-1, -1)) * 2));
                bullets.Add(new Bullet(this.location + new Vector2(20, 20), Vector2.Normalize(new Vector2(0, -1)) * 2));
                bullets.Add(new Bullet(this.location + new Vector2(20, 20), Vector2.Normalize(new Vector2(1, -1)) * 2));
                bullets.Add(new Bullet(this.location + new Vector2(20, 20), Vector2.Normalize(new Vector2(1, 0)) * 2));
                bullets.Add(new Bullet(this.location + new Vector2(20, 20), Vector2.Normalize(new Vector2(1, 1)) * 2));
                bullets.Add(new Bullet(this.location + new Vector2(20, 20), Vector2.Normalize(new Vector2(-1, 1)) * 2));
            }
            return bullets;
        }
    }
}
