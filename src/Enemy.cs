/*
 * Models a 20x20 attacker that moves right 0.5 pixels per 1/60 s. It has 15 health, so three
 * 5-damage bullets kill it. When it touches a tower, it dies and gives that tower 5000 damage.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace LD29
{
    class Enemy:Sprite
    {
        public int damage;
        public int health;
        public Enemy(Texture2D texture, Vector2 location)
        {
            this.texture = texture;
            this.location = location;
            this.velocity = new Vector2(0.5f, 0);
            this.damage = 5000;
            this.height = 20;
            this.width = 20;
            this.health = 15;
            this.hitbox = new Rectangle(Convert.ToInt32(location.X), Convert.ToInt32(location.Y), this.width, this.height);
        }
    }
}
