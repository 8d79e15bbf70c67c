using Microsoft.Xna.Framework.Graphics;
namespace WaterExample
{
    class PostProcessor
    {
        #region Fields
        /**
         * GraphicsDevice welches die Lösung benutzt
         */
        protected GraphicsDevice GraphicsDevice;
        /**
         * Für alle Spezial Effekte benötigter SpriteBatch
         */
        protected static SpriteBatch SpriteBatch;

        /**
         * Breite des Resultats welches von diesem Objekt erstellt wird
         */
        public int GlobalWidth;
        /**
         * Höhe des Resultats welches von diesem Objekt erstellt wird
         */
        public int GlobalHeight;
        #endregion

        #region Properties
        /**
         * Effekt welcher von der Loesung benutzt wird
         */
        public Effect Effect { get; protected set; }
        /**
         * Von dem vorhergehenden Schritt erstellter Input, wird von diesem Objekt bearbeitet
         */
        public Texture2D Input { get; set; }
        /**
         * Output-Target, kann das finale Resultat (Szene) oder ein generierter Effekt sein (GodRays, Tiefenmap,...)
         */
        public RenderTarget2D OutputRenderTarget { get; set; }
        /**
         * OutputTarget welches als Hilfsziel dient
         */
        public RenderTarget2D TempRenderTarget { get; set; }
        #endregion

        #region Constructor
        public PostProcessor(Effect effect, GraphicsDevice graphicsDevice, int globalWidth, int globalHeight)
        {
            Effect = effect;
            GlobalWidth = globalWidth;
            GlobalHeight = globalHeight;
            GraphicsDevice = graphicsDevice;
            if (PostProcessor.SpriteBatch == null)
                PostProcessor.SpriteBatch = new SpriteBatch(graphicsDevice);
        }
        #endregion

        #region Methods
        /**
         * Methode wird vom PostProcessManager benutzt, benutzt einen gegebenen RenderTarget als OutputRenderTarget
         * @param: Texture2D texture:	Input der von diesem Objekt bearbeitet werden soll
         * @return: RenderTarget2D: Resultat
         */
        public virtual RenderTarget2D Draw(Texture2D texture)
        {
            //Werte an Shader übergeben (werden meistens von allen renderLösungen benutzt)
            if (Effect.Parameters["ScreenWidth"] != null)
                Effect.Parameters["ScreenWidth"].SetValue(GraphicsDevice.Viewport.Width);
            if (Effect.Parameters["ScreenHeight"] != null)
                Effect.Parameters["ScreenHeight"].SetValue(GraphicsDevice.Viewport.Height);
            return OutputRenderTarget;
        }
        #endregion
    }
}
