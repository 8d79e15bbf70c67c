using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace WaterExample
{
    public class Game1 : Game
    {
        #region Fields
        //Licht
        public static Vector3 LightDirection = new Vector3(1f, -1f, 0f);
        public static Vector3 LightColor = Color.LightYellow.ToVector3() * .75f;
        //Ein RenderTarget Objekt welcher unten als Output des CubeMaps benutzt wird (da dieser nur 2D kann muss jede Cubefläche einzeln gestartet werden)
        private RenderTarget2D _renderTargetCubeMapFace;
        private RenderTarget2D _renderTargetCubeMapFaceTemp;

        private SpriteBatch _spriteBatch;
        private TextureCube _textureCube;
        private Terrain _terrain;
        private readonly WaterC _waterC;
        private Color[] _faceData;
        //Bei jeden Render Durchgang werden die Kameramatrizen neu erstelllt und nachher wieder auf den Wert vor dem Rendern zurückgesetzt
        private Matrix _defaultView, _defaultProjection, _cubeMapProjection;
        private readonly Matrix[] _cubeMapMatrices = new Matrix[6];
        private SpriteFont _font;
        #endregion

        #region Constructor

        public Game1()
        {
            GraphicsDeviceManager graphics = new GraphicsDeviceManager(this)
            {
                PreferredBackBufferWidth = 1280,
                PreferredBackBufferHeight = 860
            };
            Content.RootDirectory = "Content";
            Camera camera = new TargetCamera(new Vector3(100, 200, 0), Vector3.Zero, this);
            Components.Add(camera);

            //SkyBox
            SkyBox skyBox = new SkyBox(this,"Models/skybox","Shaders/skybox","Textures/cubeMap");
            Components.Add(skyBox);

            //WasserOptions 
            WaterOptions waterOptions = new WaterOptions
            {
                CellSpacing = 8f, WaveMapScale = 2, Height = 256, Width = 256, WaveMapVelocity0 = new Vector2(.01f,.01f),
                WaveMapVelocity1 = new Vector2(.01f, .02f),WaterColor = new Vector4(0.0f, 0.15f, .115f, 1),WaterPosition = new Vector3(0,0,0)
            };
            //Initialisieren von Wasser (nach SkyBox, da es diese überlagert)
            _waterC = new WaterC(this)
            {
                Options = waterOptions,
                WaveHeight = 0
            };
            Components.Add(_waterC);
        }

        #endregion

        #region Functions

        #region Loading

        protected override void LoadContent()
        {
            _spriteBatch = new SpriteBatch(GraphicsDevice);
            _font = Content.Load<SpriteFont>("Text");
            //Initialisieren (Terrain,RenderTarget,...)
            _terrain = new Terrain(4, 500, 12, this);
            //DepthFormat.Depth24Stencil8 ist notwendig, da BackBuffer weder weiss noch schwarz sind. 
            _renderTargetCubeMapFace = new RenderTarget2D(GraphicsDevice, 512, 512, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);
            _renderTargetCubeMapFaceTemp = new RenderTarget2D(GraphicsDevice, 512, 512, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);
            _textureCube = new TextureCube(GraphicsDevice, 512, false, SurfaceFormat.Color);
            _faceData = new Color[512 * 512];
            _defaultView = Camera.View;
            _defaultProjection = Camera.Projection;
            LoadCubeMatrices();
        }
        #endregion
        #region Update

        protected override void Update(GameTime gameTime)
        {
            if (Keyboard.GetState().IsKeyDown(Keys.Escape))
                Exit();
            LoadCubeMatrices(); //Position der Camera könnte verändert worden sein
            base.Update(gameTime);
        }

        #endregion

        #region Draw

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            GraphicsDevice.BlendState = BlendState.Opaque;
            CreateDynamicCubeMap(gameTime);

            DrawObjects(gameTime);
            DrawInfoText();
        }

        private void CreateDynamicCubeMap(GameTime gameTime)
        {
            _defaultView = Camera.View;

            Camera.Projection = _cubeMapProjection;
            //Erstellt von jede CubeMapFace eine Texture2D,
            //Übergiebt diese MeshContent (Data) anhand der CubeMapMatrix in die CubeMap
            for (int i = 0; i < _cubeMapMatrices.Length; i++)
            {
                Camera.View = _cubeMapMatrices[i];
                RenderCubeMapFace(gameTime);
                FlipRenderTargetHorizontal(); //TextureCube verlangt eine 2D horizontal geflippte Textur welche dafür benutzt wird
                _renderTargetCubeMapFace.GetData(_faceData);
                _textureCube.SetData((CubeMapFace)i, _faceData);
            }
        }
        private void RenderCubeMapFace(GameTime gameTime)
        {
            GraphicsDevice.SetRenderTargets(_renderTargetCubeMapFaceTemp);
            GraphicsDevice.Clear(Color.White); //Color.White als neutrale Farbe, da bei Wasser String mit der Grundfarbe multipliziert wird
            _terrain.Draw(Camera.View, Camera.Projection);
            base.Draw(gameTime);
            GraphicsDevice.SetRenderTargets(null);
        }

        //Flipped die Textur horizontal im RenderTarget (TextureCube verlangt Textur welche horizontal geflippt ist
        private void FlipRenderTargetHorizontal()
        {
            GraphicsDevice.SetRenderTargets(_renderTargetCubeMapFace);
            _spriteBatch.Begin();
            _spriteBatch.Draw(_renderTargetCubeMapFaceTemp, new Rectangle(0, 0, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height),
                            new Rectangle(0, 0, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height), Color.White, 0, Vector2.Zero,
                            SpriteEffects.FlipHorizontally, 1f);
            _spriteBatch.End();
            GraphicsDevice.SetRenderTargets(null);
        }

        private void DrawObjects(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.White);
            Camera.View = _defaultView;
            Camera.Projection = _defaultProjection;
            _waterC.CubeMap = _textureCube;
            _waterC.SetEffectParameter();
            _terrain.Draw(Camera.View, Camera.Projection);
            _waterC.Draw();
            base.Draw(gameTime);
        }
        //Text von WaveHeight + WaveFrequenz (Anzahl Wellen)
        private void DrawInfoText()
        {
            _spriteBatch.Begin();
            _spriteBatch.DrawString(_font, "WaveHeight(+/-): " + _waterC.WaveHeight.ToString("F"), new Vector2(0.0f, 0.0f), Color.White);
            _spriteBatch.DrawString(_font, "WaveFrequenzy(O/L): " + _waterC.Options.WaveMapScale.ToString("F"), new Vector2(0.0f, 20.0f), Color.White);
            _spriteBatch.End();
        }
        /*
         * Erstellen einer 90Grad Perspektive wobei jede Kameraposition gegenüber den Achsen sind (oben,unten,rechts,....)
         * Die Blickrichtung der Kameras ist die aktuelle Position dieser Kameras + Normale dieser Achse
         */ 
        private void LoadCubeMatrices()
        {
            _cubeMapProjection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver2, 1, 0.1f, 10000);
            Vector3 pos = Camera.Position;
            _cubeMapMatrices[0] = Matrix.CreateLookAt(pos, pos + Vector3.UnitX, Vector3.Up);

            _cubeMapMatrices[1] = Matrix.CreateLookAt(pos, pos - Vector3.UnitX, Vector3.Up);

            _cubeMapMatrices[2] = Matrix.CreateLookAt(pos, pos + Vector3.UnitY, -Vector3.UnitZ);

            _cubeMapMatrices[3] = Matrix.CreateLookAt(pos, pos - Vector3.UnitY, Vector3.UnitZ);

            _cubeMapMatrices[4] = Matrix.CreateLookAt(pos, pos + Vector3.UnitZ, Vector3.Up);

            _cubeMapMatrices[5] = Matrix.CreateLookAt(pos, pos - Vector3.UnitZ, Vector3.Up);
        }
        #endregion
        #endregion
    }
}
