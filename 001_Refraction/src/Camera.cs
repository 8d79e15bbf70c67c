using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Refraction
{
    public abstract class Camera : GameComponent
    {
        public static Matrix view;
        public static Matrix projection;
        public static Vector3 position;
        public BoundingFrustum boundingFrustum { get; private set; }

        public bool IsAppActive
        {
            get
            {
                return isAppActive;
            }
            set 
            { 
                isAppActive = value; 
            }
        }

        /// <summary>
        /// Does not change camera position. Only the _cameraPosition used in the view matrix calculations
        /// has its value updated via the passed pos.
        /// </summary>
        /// <param name="pos">position to set the camera for internal calculations in the view matrix</param>
        public static void SetPosition(Vector3 pos)
        {
            position = pos;
        }

        protected Camera(Game game)
            :base(game)
        {
        }

        public override void Initialize()
        {
            GeneratePerspectiveProjectionMatrix(MathHelper.PiOver2);
            base.Initialize();
        }

        /// <summary>
        /// isAppActive is not controlled by this class
        /// </summary>
        private bool isAppActive = true;

        private void GeneratePerspectiveProjectionMatrix(float FOV)
        {
            // Get the backbuffer height and width from the graphics device manager.
            PresentationParameters pp = Game.GraphicsDevice.PresentationParameters;
            float aspectRatio = (float)pp.BackBufferWidth / pp.BackBufferHeight;
           
            // Generate the perspective matrix using the aspect ratio and FOV.
            projection = Matrix.CreatePerspectiveFieldOfView(FOV, aspectRatio,
                    0.1f, 10000f);
        }

        private void GenerateFrustum()
        {
            // Create frustum
            Matrix viewProjection = view * projection;
            boundingFrustum = new BoundingFrustum(viewProjection);
        }

        public bool IsBoundingVolumeInView(BoundingSphere boundingSphere)
        {
            return (boundingFrustum.Contains(boundingSphere) != ContainmentType.Disjoint);
        }

        public bool IsBoundingVolumeInView(BoundingBox boundingBox)
        {
            return (boundingFrustum.Contains(boundingBox) != ContainmentType.Disjoint);
        }

        public override void Update(GameTime gameTime)
        {
            GenerateFrustum();
        }
    }
}
