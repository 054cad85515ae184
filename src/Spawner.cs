/*
 * Produces enemies of one type on a fixed interval. Each Update adds the frame time, and when more
 * than one interval has built up, it subtracts one interval and spawns one enemy. It spawns only
 * if total game time has reached startAt. Intervals before startAt are used up without spawning,
 * so no backlog appears at the start time. Tanks spawn at ground level, and UFOs at a random
 * height.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace LD29
{
    class Spawner
    {
        private float interval;
        /// <summary>
        /// Keeps the leftover time after each interval, so spawns stay evenly spaced. Each call
        /// spawns at most one enemy, however much time has passed.
        /// </summary>
        private float elapsedTime;
        private Texture2D texture;
        private float startAt;
        private string type;
        private Random random;
        public Spawner(float interval, float startAt, string type, Texture2D texture)
        {
            this.startAt = startAt;
            this.elapsedTime = 0;
            this.interval = interval;
            this.texture = texture;
            this.type = type;
            this.random = new Random();
        }
        public List<Enemy> Update(GameTime gameTime)
        {
            List<Enemy> enemies = new List<Enemy>();
            elapsedTime += gameTime.ElapsedGameTime.Milliseconds/1000.0f;
            if (elapsedTime > this.interval)
            {
                elapsedTime -=  this.interval;
                // Game1 stops calling Update after game over, so the total time is checked only
                // while the game is running.
                if (gameTime.TotalGameTime.TotalSeconds >= startAt)
                {
                    switch (this.type)
                    {
                        case "tank":
                            // Y 360 with a 20-pixel height puts the enemy's bottom edge on the
                            // ground line at 380.
                            enemies.Add(new Enemy(this.texture, new Vector2(0, 360)));
                            break;
                        case "ufo":
                            // Next(10, 310) gives a Y from 10 to 309, so a UFO can fly at the
                            // height of most blocks in a tower.
                            enemies.Add(new Enemy(this.texture, new Vector2(0, random.Next(10, 360 - 50))));
                            break;
                        default:
                            enemies.Add(new Enemy(this.texture, new Vector2(0, 360)));
                            break;
                    }
                }
            }
            return enemies;
        }
    }
}
