// Stand-in for the OldMoatGames animated GIF player, a Unity plug-in no registry serves. Init decodes
// the GIF with SkiaSharp and shows a texture of its size; there is no renderer, so no frame animation.
using SkiaSharp;
using UnityEngine;
using UnityEngine.UI;

namespace OldMoatGames
{
    public enum GifPath { PersistentDataPath }

    public class AnimatedGifPlayer : MonoBehaviour
    {
        public GifPath Path;
        // Relative to Path, or a full path.
        public string FileName;
        public bool AutoPlay;

        public void Init()
        {
            string file = System.IO.Path.Combine(Application.persistentDataPath, FileName);
            using (SKCodec codec = SKCodec.Create(file))
            {
                if (codec == null || codec.EncodedFormat != SKEncodedImageFormat.Gif)
                {
                    Debug.Log("AnimatedGifPlayer: error: not a GIF: " + file);
                    return;
                }
                using (SKBitmap frame = SKBitmap.Decode(codec))
                {
                    GetComponent<RawImage>().texture = new Texture2D(frame.Width, frame.Height);
                    Debug.Log("AnimatedGifPlayer: " + file + " " + frame.Width + "x" + frame.Height + ", " + codec.FrameCount + " frames");
                }
            }
        }
    }
}
