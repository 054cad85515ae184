/*
 * Runs the game loop. Ten towers stand in 40-pixel columns starting at X 200, and enemies from
 * timed spawners walk in from the left. Hovering a shop button (recorded during Draw) and clicking
 * selects a block type. Clicking above the ground over a live tower stacks that block on top, if
 * the player can afford it. Every frame, towers sink by their weight. Once per second, towers
 * shoot and cash blocks pay out. Bullets damage enemies for score, and enemies that touch a tower
 * add damage that speeds its sinking. The game ends when no tower has a live block.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LD29
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Clicks and the placement preview only count above this Y, and bullets are dropped once
        /// they reach it.
        /// </summary>
        const int groundLine = 380;

        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        Texture2D block;
        Texture2D background;
        SpriteFont mainFont;

        SoundEffect build;
        SoundEffect fail;
        Song music;
        /// <summary>
        /// Remembers that the left button was already down, so a held press acts only once.
        /// </summary>
        bool wasClicked;
        Tower[] towers;
        int money;
        float score;
        bool gameOver;
        List<Button> buttons;
        private bool songstart;
        private Texture2D moneyTexture;
        private Texture2D balloon;
        private Texture2D tank;
        private List<Enemy> enemies = new List<Enemy>();
        private SoundEffect hit;
        private List<Bullet> bullets;
        private Texture2D bulletTexture;
        private List<Spawner> spawns = new List<Spawner>();
        private Texture2D longTexture;
        private Texture2D multiTexture;
        /// <summary>
        /// Accumulates seconds. When it passes 1, eventFlipped is set for that single frame, which
        /// drives shooting and income.
        /// </summary>
        private float eventSeconds;
        private bool eventFlipped;
        private SoundEffect bulletHit;
        /// <summary>
        /// Holds the button under the cursor. Draw recomputes it every frame and Update reads it,
        /// so a click uses the hover state from the previous Draw.
        /// </summary>
        private Button selectedButton;
        private Texture2D selectedTexture;
        /// <summary>
        /// Holds the block type the next placement click builds, as copied from a button.
        /// </summary>
        int selectedCost;
        float selectedWeight;
        string selectedName;
        private Texture2D baseTexture;
        private SoundEffect selectSound;
        private Texture2D ufoTexture;

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferHeight = 600;
            graphics.PreferredBackBufferWidth = 800;
            graphics.ApplyChanges();
            Content.RootDirectory = "Content";
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            IsMouseVisible = true;

            bullets = new List<Bullet>();
            eventSeconds = 0;
            gameOver = false;
            // The player starts with 50 money and no score.
            money = 50;
            score = 0;

            this.selectedButton = null;
            
            Window.Title = "Sinking tower";

            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            block = Content.Load<Texture2D>("tile");
            background = Content.Load<Texture2D>("background");
            moneyTexture = Content.Load<Texture2D>("money");

            balloon = Content.Load<Texture2D>("balloon");
            tank = Content.Load<Texture2D>("tank");
            bulletTexture = Content.Load<Texture2D>("bullet");
            baseTexture = Content.Load<Texture2D>("base");

            multiTexture = Content.Load<Texture2D>("multi");
            longTexture = Content.Load<Texture2D>("longshot");
            ufoTexture = Content.Load<Texture2D>("ufo");
            build = Content.Load<SoundEffect>("build");
            fail = Content.Load<SoundEffect>("fail");
            hit = Content.Load<SoundEffect>("hit");
            bulletHit = Content.Load<SoundEffect>("bulletHit");
            selectSound = Content.Load<SoundEffect>("selectTower");
            music = Content.Load<Song>("backgroundMusic.wav");
            mainFont = Content.Load<SpriteFont>("SpriteFont1");

            // Sets the starting selection to a gun at cost 10 and weight 1. This differs from the
            // gun button's 5 and 3 until a button is clicked.
            this.selectedTexture = block;
            selectedCost = 10;
            selectedWeight = 1;
            selectedName = "gun";

            buttons = new List<Button>();
            // The arguments are texture, position, name, cost and weight. Both "cash" buttons
            // build a cash block but differ in price and weight. The negative weight of "lift"
            // slows a tower's sinking.
            buttons.Add(new Button(baseTexture, new Vector2(20, 500), "base", 5, 1));
            buttons.Add(new Button(block, new Vector2(110, 500), "gun", 5, 3));
            buttons.Add(new Button(multiTexture, new Vector2(200, 500), "multi", 25, 2));
            buttons.Add(new Button(longTexture, new Vector2(290, 500), "range", 30, 2));
            buttons.Add(new Button(moneyTexture, new Vector2(380, 500), "cash", 30, 4));
            buttons.Add(new Button(balloon, new Vector2(470, 500), "lift", 55, -5));
            buttons.Add(new Button(moneyTexture, new Vector2(560, 500), "cash", 75, 1));

            towers = new Tower[10];
            wasClicked = false;

            //Generate tower blocks
            for (int i = 0; i < towers.Length; i++)
            {
                towers[i] = new Tower();
                // Every tower starts with a base block at X = 200 + 40*i and Y 340. Its bottom
                // edge therefore sits at groundLine 380, which is also where blocks die.
                towers[i].blocks.Add(new Block(this.baseTexture, new Vector2(i*40+200, 340), "base",-.1f)); 
            }
            //Start with basic stuff
            towers[0].blocks.Add(new Block(block, new Vector2(200, 300), "gun", 1f));
            // Tower 9 (X 560) gets a balloon and a cash block. Its weights sum to -0.1 - 5 + 2 =
            // -3.1, so Tower.Update clamps it to the minimum sink speed. The type "balloon" does
            // not shoot.
            towers[9].blocks.Add(new Block(balloon, new Vector2(560, 300), "balloon",  -5f));
            towers[9].blocks.Add(new Block(moneyTexture, new Vector2(560, 260), "cash", 2));


            // The arguments are interval, start time in seconds, type and texture. Every spawner's
            // timer runs from the first frame, but it spawns nothing before its start time. For
            // example, the third entry adds a tank every 3.5 seconds from second 45.
            spawns = new List<Spawner>();
            //Spawners come in this order
            spawns.Add(new Spawner(4,0, "tank", tank));
            spawns.Add(new Spawner(21,0, "ufo", ufoTexture));
            spawns.Add(new Spawner(3.5f,45, "tank", tank));
            spawns.Add(new Spawner(3.25f,60, "tank", tank));
            spawns.Add(new Spawner(7,60, "ufo", ufoTexture));
            spawns.Add(new Spawner(1, 90,"tank", tank));
            spawns.Add(new Spawner(1, 120,"tank", tank));
            spawns.Add(new Spawner(2, 150,"ufo", ufoTexture));
            spawns.Add(new Spawner(1, 180,"tank", tank));
            spawns.Add(new Spawner(2.1f, 210,"ufo", ufoTexture));
            spawns.Add(new Spawner(2.2f, 240,"ufo", ufoTexture));
            spawns.Add(new Spawner(.75f, 300, "tank", tank));
            spawns.Add(new Spawner(.7f, 360, "tank", tank));
            spawns.Add(new Spawner(1, 360, "ufo", ufoTexture));

            
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
            spriteBatch.Dispose();
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // Music starts once, on the first Update.
            if (!songstart)
            {
                MediaPlayer.IsRepeating = true;
                MediaPlayer.IsShuffled = true;
                MediaPlayer.Play(music);
                songstart = true;
            }
            eventFlipped = false;
            // Milliseconds is the millisecond part of the frame time. Subtracting 1 instead of
            // resetting keeps the remainder, so ticks stay about one second apart.
            eventSeconds += gameTime.ElapsedGameTime.Milliseconds / 1000.0f;
            if (eventSeconds > 1.0)
            {
                eventSeconds--;
                eventFlipped = true;
            }
            // Allows the game to exit
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed || Keyboard.GetState().IsKeyDown(Keys.Escape))
                this.Exit();

            var mouseState = Mouse.GetState();
            if (mouseState.LeftButton == ButtonState.Pressed)
            {
                if (!this.wasClicked)
                {
                    if (!gameOver)
                    {
                        int towerId = getTowerId(towers.Length, mouseState.Position.X);
                        // A new press is handled in priority order. First, build if the cursor is
                        // over a live tower column above the ground and money covers the
                        // selection. Otherwise, select the hovered button if it is affordable.
                        // Otherwise, play the fail sound. Buttons sit at Y 500, below groundLine,
                        // so clicking one never builds.
                        if (towerId != -1 && mouseState.Position.Y <= groundLine && !towers[towerId].dead && money >= this.selectedCost)
                        {
                            // The block goes where the preview is drawn, on top of the tower's
                            // highest block, with the weight of the current selection.
                            towers[towerId].blocks.Add(new Block(this.selectedTexture, getTowerVector(towers, mouseState.Position.X), this.selectedName, this.selectedWeight));
                            build.Play();
                            money -= this.selectedCost;
                        }
                        else if (this.selectedButton != null && this.selectedButton.cost <= money)
                        {
                            selectSound.Play();
                            this.selectedTexture = selectedButton.texture;
                            this.selectedName = selectedButton.name;
                            this.selectedCost = selectedButton.cost;
                            this.selectedWeight = selectedButton.weight;
                        }
                        else
                        {
                            fail.Play();
                        }
                    }
                    // This is set even after game over, so presses are still debounced while the
                    // game is frozen.
                    wasClicked = true;
                }
            }
            else
            {
                wasClicked = false;
            }


            // After game over, the simulation stops. The game-over check below still runs.
            if (!gameOver)
            {
                foreach (Tower tower in towers)
                {
                    // Sinking happens every frame. Shooting and income happen only on the
                    // once-per-second tick, one cash block paying 1.
                    tower.Update(gameTime);
                    if (eventFlipped)
                    {
                        tower.Shoot(enemies, bullets, this.bulletTexture);
                        money += tower.Income();
                    }
                }
                foreach (Enemy enemy in enemies)
                {
                    if (!enemy.dead)
                    {
                        enemy.Update(gameTime);
                        // X + 20 is the enemy's right edge, since it is 20 pixels wide. So the
                        // tower checked is the column the enemy is entering.
                        int attackingTowerId = getTowerId(towers.Length, Convert.ToInt32(enemy.location.X + 20));
                        if (attackingTowerId != -1)
                        {
                            if (!towers[attackingTowerId].dead)
                            {
                                if (towers[attackingTowerId].intersects(enemy))
                                {
                                    // Contact kills the enemy and adds its damage to the tower.
                                    // Tower.Update turns that damage into extra sinking.
                                    enemy.dead = true;
                                    towers[attackingTowerId].TakeDamage(enemy.damage);
                                    hit.Play();
                                }
                            }
                        }
                    }
                }
                foreach (var bullet in bullets)
                {
                    bullet.Update(gameTime);
                    // Each hit adds 5 to the score. The score is a float but is shown rounded.
                    int hits = bullet.Hit(enemies);
                    if (hits > 0)
                    {
                        this.score += hits;
                        bulletHit.Play();
                    }
                }
                foreach (var spawn in this.spawns)
                {
                    // Each spawner returns an empty list on most frames and one enemy when its
                    // interval elapses after its start time.
                    List<Enemy> newEnemies = spawn.Update(gameTime);
                    foreach (var enemy in newEnemies)
                    {
                        this.enemies.Add(enemy);
                    }
                }
                //Remove dead sprites
                enemies = enemies.Where(enemy => !enemy.dead).ToList();
                // Dead bullets are removed, as are bullets outside X -8..808 or outside Y 8..380.
                // Both filters build new lists after the loops above, so no list is changed while
                // it is being enumerated.
                bullets = bullets.Where(bullet => !bullet.dead && bullet.location.X > -bullet.width && bullet.location.X  < 800 + bullet.width && bullet.location.Y > bullet.height && bullet.location.Y < groundLine).ToList();
            }


            // A tower is dead when none of its blocks is live. Once every tower is dead, gameOver
            // is set for good.
            var towersDead = true;
            foreach (var tower in towers)
            {
                if (!tower.dead)
                {
                    towersDead = false;
                }
            }
            if (towersDead)
            {
                gameOver = true;
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.CornflowerBlue);

            // The background, buttons and towers are drawn with AlphaBlend, where Block's White *
            // opacity tint gives the fade. Enemies and bullets are drawn afterwards in a second
            // NonPremultiplied batch, so they appear above everything else.
            spriteBatch.Begin(SpriteSortMode.Immediate ,BlendState.AlphaBlend);
            spriteBatch.Draw(background, Vector2.Zero, Color.White);
            // The hovered button is found fresh each frame, and the button flags are reset before
            // each one is drawn.
            this.selectedButton = null;

            var mouse = Mouse.GetState();
            Rectangle cursorRectangle = new Rectangle(mouse.Position.X, mouse.Position.Y, 1, 1);

            foreach (var button in this.buttons)
            {
                if (button.clickArea.Intersects(cursorRectangle))
                {
                    this.selectedButton = button;
                    button.isHighlighted = true;
                }
                else
                {
                    button.isHighlighted = false;
                }
                button.Draw(spriteBatch, mainFont, money);
            }

            foreach (Tower tower in towers)
            {
                tower.Draw(spriteBatch);
            }
            // Draws a ghost of the selected block where a click would place it, green or pink by
            // getTowerColor.
            if (mouse.Position.Y <= groundLine)
            {
                spriteBatch.Draw(this.selectedTexture, getTowerVector(towers, mouse.Position.X), getTowerColor(towers, mouse.Position.X));
            }
            spriteBatch.DrawString(mainFont, String.Format("Money: {0}", money), new Vector2(650, 500), Color.Black);
            spriteBatch.DrawString(mainFont, String.Format("Score: {0}", Convert.ToInt32(score)), new Vector2(650, 530), Color.Black);
            if (gameOver)
            {
                spriteBatch.DrawString(mainFont, "Game Over!", new Vector2(300, 100), Color.Black);
            }
            spriteBatch.End();
            spriteBatch.Begin(SpriteSortMode.Immediate,BlendState.NonPremultiplied);
            foreach (Enemy enemy in enemies)
            {
                enemy.Draw(spriteBatch);
            }
            foreach (var bullet in bullets)
            {
                bullet.Draw(spriteBatch);
            }
            spriteBatch.End();

            base.Draw(gameTime);
        }


        /// <summary>
        /// What is the tower location of our mouse to place a new tower
        /// </summary>
        /// <param name="towers"></param>
        /// <param name="x"></param>
        /// <returns></returns>
        private Vector2 getTowerVector(Tower[] towers, int x)
        {
            // Above a live tower, the result sits one block above the tower's highest block.
            // Otherwise x is snapped down to a multiple of 40 at Y 340. For example, x = 250 gives
            // tower 1: if its top block is at Y 300, the result is (240, 260).
            int towerId = getTowerId(towers.Length, x);
            float height = 0;


            if (towerId >= 0 && towerId < towers.Length)
            {
                if (!towers[towerId].dead)
                {
                    // A live tower has at least one block, so this is a real block's Y and not
                    // getMaxY's 800 fallback.
                    height = towers[towerId].getMaxY();
                }
            }

            // When towerId is -1, the || stops before indexing the array.
            if (towerId == -1 || towers[towerId].dead)
            {
                return new Vector2(x / 40 * 40, 340);
            }
            else
            {
                return new Vector2(towerId * 40 + 200, height-40);
            }
            
        }
        //Dual color method - in reality returns green or pink
        private Color getTowerColor(Tower[] towers, int x)
        {
            // The colour uses the same tower and money tests as the build branch in Update. It is
            // green exactly when a click at this X, above the ground, would build.
            int towerId = getTowerId(towers.Length, x);
            if (towerId != -1 && !towers[towerId].dead && money >= this.selectedCost)
            {
                return Color.SpringGreen *.6f;
            }
            else
            {
                return Color.Pink * .6f;
            }
            
        }
        //Given an x position, return the tower number if it exists
        private int getTowerId(int towerLength, int x)
        {
            // Floored, so x from 161 to 199, left of the first tower, gives no tower.
            int towerId = (int)Math.Floor((x - 200) / 40.0);
            // Valid ids are 0 to 9, covering x from 200 to 599. For example, x = 560 gives
            // (360/40) = 9, and x = 600 gives 10, which returns -1.
            if (towerId >= 0 && towerId < towerLength)
            {
                return towerId;
            }
            else
            {
                return -1;
            }
            
        }
    }
}
