/*
 * Holds the view matrix, projection matrix and eye position as static values shared by every
 * camera and by Game1's cube-map pass, which swaps View and Projection during rendering.
 * Initialize builds a 90-degree perspective projection from the back-buffer aspect ratio. Each
 * Update rebuilds the view frustum from the current View times Projection. The two visibility
 * tests check a sphere or box against that frustum, so they need one Update first and reflect View
 * as it was at that Update.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace WaterExample
{
    public abstract class Camera : GameComponent
    {
        #region Fields

        public static Matrix View;
        public static Matrix Projection;
        public static Vector3 Position;
        private bool _isAppActive = true;

        #endregion

        #region Properties

        public BoundingFrustum BoundingFrustum { get; private set; }

        public bool IsAppActive
        {
            get { return _isAppActive; }
            set { _isAppActive = value; }
        }
        #endregion
        #region Constructor

        protected Camera(Game game) : base(game) { }
        #endregion

        #region Methods

        public static void SetPosition(Vector3 pos)
        {
            Position = pos;
        }

        public override void Initialize()
        {
            GeneratePerspectiveProjectionMatrix(MathHelper.PiOver2);
            base.Initialize();
        }
        
        private void GeneratePerspectiveProjectionMatrix(float fov)
        {
            PresentationParameters pp = Game.GraphicsDevice.PresentationParameters;
            // With the 1280 by 860 back buffer that Game1 requests, this is about 1.49; near and
            // far planes are 0.1 and 10000.
            float aspectRatio = (float)pp.BackBufferWidth / pp.BackBufferHeight;
            Projection = Matrix.CreatePerspectiveFieldOfView(fov, aspectRatio, 0.1f, 10000f);
        }

        private void GenerateFrustum()
        {
            Matrix viewProjection = View * Projection;
            BoundingFrustum = new BoundingFrustum(viewProjection);
        }

        public bool IsBoundingVolumeInView(BoundingSphere boundingSphere)
        {
            return BoundingFrustum.Contains(boundingSphere) != ContainmentType.Disjoint;
        }

        public bool IsBoundingVolumeInView(BoundingBox boundingBox)
        {
            return BoundingFrustum.Contains(boundingBox) != ContainmentType.Disjoint;
        }

        public override void Update(GameTime gameTime)
        {
            GenerateFrustum();
        }

        #endregion
    }
}
