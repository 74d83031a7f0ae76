/*
 * Resizes a Texture2D into a new texture, with either nearest-pixel sampling or a horizontal blend
 * between neighbouring source pixels. Texture reads and writes happen on the calling thread, while
 * the per-pixel loop works only on Color arrays inside Task.Run.
 */
using System.Threading.Tasks;

using UnityEngine;

namespace EVLETEC.Wonderland
{
    public static class TextureExtensions
    {
        /// <summary>
        /// Duplicate a texture and scale it to the "width" and "height" related parameters specified.
        /// </summary>
        /// <param name="width">If -1, wont change the current width of the texture.</param>
        /// <param name="height">If -1, wont change the current height if the texture.</param>
        public static async Task< Texture2D >   Scale( this Texture2D texture , int width = -1 , int height = -1 , ETexture2DScale type = ETexture2DScale.Auto )
        {
            // Same texture dimensions
            if (width <= 0)
            {
                // Both sizes non-positive gives a same-size copy that keeps the source format,
                // without mipmaps.
                if (height <= 0)
                {
                    Texture2D nTexture = new Texture2D( texture.width , texture.height , texture.format , false );
                    nTexture.SetPixels( texture.GetPixels() );
                    nTexture.Apply();
                    return nTexture;
                }
                // A missing size is derived from the other to keep the aspect ratio. Example: a
                // 200x100 texture asked for height 50 gives width round(200 * 50/100) = 100.
                width = Mathf.RoundToInt( texture.width * ( ( float )height / texture.height ) );
            }
            else if (height <= 0)
            {
                height = Mathf.RoundToInt( texture.height * ( ( float )width / texture.width ) );
            }

            // Auto picks blending only when the width grows, since width/newWidth is then below 1;
            // e.g. 100 to 200 gives 0.5, so blending, while 200 to 100 gives 2, so point sampling.
            var bilinear = type == ETexture2DScale.Linear || ( type != ETexture2DScale.Point && ( float )texture.width / width < 1.0f );

            Color[] texColors = texture.GetPixels();
            // Unlike the copy path, the scaled texture is built with the default Texture2D
            // constructor and so does not take the source format.
            Texture2D   newTexture = new Texture2D( width , height );
            Color[]     newColors = newTexture.GetPixels();
            int         w1 = texture.width;
            float       wratio = ( float )texture.width / width;
            float       hratio = ( float )texture.height / height;

            await Task.Run(() =>
            {
                if (bilinear)
                {
                    Color   avg = Color.clear;
                    float   count = 0.0f;
                    float   incr = wratio;
                    for (int y = 0; y < height; y++)
                    {
                        int     newWy = y * width;
                        int     origWy = Mathf.FloorToInt(y * hratio) * w1;
                        int     prevSample = origWy;
                        for (int x = 0; x < width; x++)
                        {
                            int origX = Mathf.FloorToInt(x * wratio);
                            int sample = origWy + origX;
                            // Each source column repeats for about 1/wratio output pixels; on a
                            // new column the previous source pixel is written and stored as avg,
                            // then later pixels blend toward the current one. Example with wratio
                            // 0.5: x=2 writes source 0, x=3 blends source 1 with source 0 at 0.5.
                            if ( prevSample != sample )
                            {
                                prevSample = sample;
                                avg = texColors[ sample - 1 ];
                                count = 0.0f;
                                newColors[ newWy + x ] = texColors[ sample - 1 ];
                            }
                            else
                            {
                                count += incr;
                                // Columns before 1/wratio copy the source pixel directly; avg is
                                // still clear there, having been reset at the end of the previous
                                // row.
                                newColors[ newWy + x ] = x < 1.0f / wratio ? texColors[ sample ] : BlendColors( texColors[ sample ] , avg , count );
                            }
                        }
                        avg = Color.clear;
                        count = 0.0f;
                    }
                }
                else
                {
                    for (int y = 0; y < height; y++)
                    {
                        int newWy = y * width;
                        int origWy = Mathf.FloorToInt(y * hratio) * w1;
                        for (int x = 0; x < width; x++)
                        {
                            // Nearest sampling: output (x, y) reads source column floor(x *
                            // wratio) in row floor(y * hratio). Example with wratio 2: x=3 reads
                            // column 6.
                            newColors[ newWy + x ] = texColors[ Mathf.FloorToInt( x * wratio ) + origWy ];
                        }
                    }
                }
            });

            newTexture.SetPixels( newColors );
            newTexture.Apply();
            return newTexture;
        }

        static Color BlendColors( Color c1 , Color c2 , float rat )
        {
            return new Color
            ( 
                c1.r * rat + c2.r * ( 1.0f - rat ),
                c1.g * rat + c2.g * ( 1.0f - rat ),
                c1.b * rat + c2.b * ( 1.0f - rat ),
                Mathf.Max( c1.a , c2.a )
            );
        }
    }
}
