/*
 * Composites a top ARGB layer onto a bottom layer of the same layout, writing the result into
 * bottomLayer pixel by pixel. BlendPaint and BlendMultiply add a top colour unscaled to the bottom
 * colour scaled by 255 - a, which matches top colours premultiplied by alpha. When colours are
 * mixed, the bottom alpha byte is carried over unchanged. Divisions by 255 are done as a multiply
 * by 0x8081 followed by a shift right by 23.
 */
using System.Windows;
using System.Windows.Media;
namespace Gallatia.Imaging.Silverlight.Utilities {
    public static class BlendHelper {
        public static void BlendPaint(int[] topLayer, int[] bottomLayer) {
            // The loop runs over the length of bottomLayer, so topLayer must be at least as long.
            int bLength = bottomLayer.Length;
            int r, g, b, ia, a, ra, ga, ba, i, ir, ig, ib;
            for (i = 0; i < bLength; ++i) {
                ia = topLayer[i];
                // A top pixel of 0 leaves the bottom pixel as it is.
                if (ia != 0) {
                    a = (byte)(ia >> 24);
                    if (a == 255) {
                        // An opaque top pixel replaces the bottom pixel, alpha included.
                        bottomLayer[i] = ia;
                    } else {
                        ib = bottomLayer[i];
                        r = ib & unchecked((int)0xff000000);
                        ir = (ib >> 16) & 255;
                        ig = (ib >> 8) & 255;
                        ib = ib & 255;
                        ra = (ia >> 16) & 255;
                        ga = (ia >> 8) & 255;
                        ba = ia & 255;

                        a = 255 - a;

                        // top + bottom·(255 - a)/255. 255·255·0x8081 = 2,139,127,425 still fits in
                        // an int and shifts to 255. For example, top 0x80800000 over 0xff0000ff
                        // gives red 128 and blue 127, so the result is 0xff80007f.
                        bottomLayer[i] = r |
                                (ra + ((a * ir * 0x8081) >> 23)) << 16 |
                                (ga + ((a * ig * 0x8081) >> 23)) << 8 |
                                (ba + ((a * ib * 0x8081) >> 23));
                    }
                }
            }
        }

        public static void BlendMultiply(int[] topLayer, int[] bottomLayer) {
            int bLength = bottomLayer.Length;
            int r, g, b, ia, a, ra, ga, ba, i, ir, ig, ib;
            for (i = 0; i < bLength; ++i) {
                ia = topLayer[i];
                if (ia != 0) {
                    a = (byte)(ia >> 24);
                    ib = bottomLayer[i];
                    r = ib & unchecked((int)0xff000000);
                    ir = (ib >> 16) & 255;
                    ig = (ib >> 8) & 255;
                    ib = ib & 255;

                    ra = (ia >> 16) & 255;
                    // Products are divided by 256 through >> 8; for example, 255·255 >> 8 = 254.
                    ra = (ra * ir) >> 8;

                    ga = (ia >> 8) & 255;
                    ga = (ga * ig) >> 8;

                    ba = ia & 255;
                    ba = (ba * ib) >> 8;
                    // An opaque top stores the product. Otherwise the product is added to the
                    // bottom scaled by (255 - a)/255.
                    if (a == 255) {
                        bottomLayer[i] = r | (ra << 16) | (ga << 8) | ba;
                    } else {
                        a = 255 - a;
                        bottomLayer[i] = r |
                                       (ra + ((a * ir * 0x8081) >> 23)) << 16 |
                                       (ga + ((a * ig * 0x8081) >> 23)) << 8 |
                                       (ba + ((a * ib * 0x8081) >> 23));
                    }
                }
            }
        }

        /// <summary>
        /// Adds top channels to bottom channels with a cap at 255. When the top is not opaque, the
        /// result moves from the bottom colour toward that sum by a/255.
        /// </summary>
        public static void BlendAdd(int[] topLayer, int[] bottomLayer) {
            int bLength = bottomLayer.Length;
            int r, g, b, ia, a, ra, ga, ba, i, ir, ig, ib;
            for (i = 0; i < bLength; ++i) {
                ia = topLayer[i];
                if (ia != 0) {
                    a = (byte)(ia >> 24);
                    ib = bottomLayer[i];
                    r = ib & unchecked((int)0xff000000);
                    ir = (ib >> 16) & 255;
                    ig = (ib >> 8) & 255;
                    ib = ib & 255;

                    ra = (ia >> 16) & 255;
                    ga = (ia >> 8) & 255;
                    ba = ia & 255;
                    ra += ir;
                    if (ra > 255) {
                        ra = 255;
                    }
                    ga += ig;
                    if (ga > 255) {
                        ga = 255;
                    }
                    ba += ib;
                    if (ba > 255) {
                        ba = 255;
                    }
                    if (a == 255) {
                        bottomLayer[i] = r | (ra << 16) | (ga << 8) | ba;
                    } else {
                        // bottom + (sum - bottom)·a/255, where sum is never below bottom. For
                        // example, bottom 100 and top 200 at a = 128 cap at 255 and give 100 +
                        // 155·128/255 = 177.
                        bottomLayer[i] = r |
                                   (ir + (((ra - ir) * a * 0x8081) >> 23)) << 16 |
                                   (ig + (((ga - ig) * a * 0x8081) >> 23)) << 8 |
                                    (ib + (((ba - ib) * a * 0x8081) >> 23));
                    }
                }
            }
        }

        /// <summary>
        /// Converts both colours with ColorHelper, keeps the first component of the top and the
        /// second and third of the bottom, and converts back. Top channels go into the conversion
        /// as stored.
        /// </summary>
        public static void BlendHueSuperSlowNOTWORKINGPREMUL(int[] topLayer, int[] bottomLayer) {
            int bLength = bottomLayer.Length;
            int r, g, b, ia, a, ra, ga, ba, i, ir, ig, ib;
            for (i = 0; i < bLength; ++i) {
                ia = topLayer[i];
                if (ia != 0) {
                    a = (byte)(ia >> 24);
                    ib = bottomLayer[i];
                    r = ib & unchecked((int)0xff000000);
                    ir = (ib >> 16) & 255;
                    ig = (ib >> 8) & 255;
                    ib = ib & 255;

                    ra = (ia >> 16) & 255;
                    ga = (ia >> 8) & 255;
                    ba = ia & 255;

                    float tr, tg, tb;
                    ColorHelper.ConvertRgbToHsv(ra / 255.0f, ga / 255.0f, ba / 255.0f, out tr, out tg, out tb);
                    float tr2, tg2, tb2;
                    ColorHelper.ConvertRgbToHsv(ir / 255.0f, ig / 255.0f, ib / 255.0f, out tr2, out tg2, out tb2);

                    Color c = ColorHelper.ConvertHsvToRgb(tr, tg2, tb2);
                    ra = c.R;
                    ga = c.G;
                    ba = c.B;

                    if (a == 255) {
                        bottomLayer[i] = r | (ra << 16) | (ga << 8) | ba;
                    } else {
                        // With partial alpha, the new colour is scaled by a/255 and added to the
                        // bottom scaled by (255 - a)/255.
                        ra = (ra * a * 0x8081) >> 23;
                        ga = (ga * a * 0x8081) >> 23;
                        ba = (ba * a * 0x8081) >> 23;
                        a = 255 - a;
                        bottomLayer[i] = r |
                                       (ra + (((a * ir) * 0x8081) >> 23)) << 16 |
                                       (ga + (((a * ig) * 0x8081) >> 23)) << 8 |
                                       (ba + (((a * ib) * 0x8081) >> 23));
                    }
                }
            }
        }

        /// <summary>
        /// Uses only the top alpha as a mask. A top pixel of 0 makes the bottom opaque black, an
        /// opaque top leaves the bottom unchanged, and any other alpha scales the bottom colour by
        /// a/255; for example, a = 128 turns 200 into 100.
        /// </summary>
        public static void BlendStencil(int[] topLayer, int[] bottomLayer) {
            int bLength = bottomLayer.Length;
            int r, bal, a, ra, ga, ba, i;
            for (i = 0; i < bLength; ++i) {
                bal = topLayer[i];
                if (bal == 0) {
                    bottomLayer[i] = unchecked((int)0xff000000);
                } else {
                    a = (byte)(bal >> 24);

                    if (a != 255) {
                        r = bottomLayer[i];
                        bal = r & unchecked((int)0xff000000);
                        ra = (r >> 16) & 255;
                        ga = (r >> 8) & 255;
                        ba = r & 255;

                        ra = (((ra * a)) * 0x8081) >> 23;
                        ga = (((ga * a)) * 0x8081) >> 23;
                        ba = (((ba * a)) * 0x8081) >> 23;
                        bottomLayer[i] = bal | ra << 16 | ga << 8 | ba;

                    }
                }
            }
        }

        /// <summary>
        /// Overlay mode: each bottom channel takes 2·b·t/255 below 128, or 255 -
        /// 2·(255-b)·(255-t)/255 from 128 up, and the result replaces the bottom channels.
        /// </summary>
        public static void BlendOverlayNOTWORKINGPREMUL(int[] topLayer, int[] bottomLayer) {
            int bLength = bottomLayer.Length;
            int r, g, b, ia, a, ra, ga, ba, i, ir, ig, ib;
            for (i = 0; i < bLength; ++i) {
                ia = topLayer[i];
                if (ia != 0) {
                    a = (byte)(ia >> 24);
                    ib = bottomLayer[i];
                    r = ib & unchecked((int)0xff000000);
                    ir = (ib >> 16) & 255;
                    ig = (ib >> 8) & 255;
                    ib = ib & 255;

                    ra = (ia >> 16) & 255;
                    ga = (ia >> 8) & 255;
                    ba = ia & 255;

                    // A non-opaque top is divided by its alpha using integer division; for
                    // example, 64 at a = 128 becomes 64·255/128 = 127.
                    if (a != 255) {
                        ra = (ra * 255) / (a);
                        ga = (ga * 255) / (a);
                        ba = (ba * 255) / (a);
                    }
                    if (ir < 128) {
                        ir = (byte)(((2 * ir * ra) * 0x8081) >> 23);
                    } else {
                        ir = (byte)(0xff - (((2 * (0xff - ir) * (0xff - ra)) * 0x8081) >> 23));
                    }
                    if (ig < 128) {
                        ig = (byte)(((2 * ig * ga) * 0x8081) >> 23);
                    } else {
                        ig = (byte)(0xff - (((2 * (0xff - ig) * (0xff - ga)) * 0x8081) >> 23));
                    }
                    if (ib < 128) {
                        ib = (byte)(((2 * ib * ba) * 0x8081) >> 23);
                    } else {
                        ib = (byte)(0xff - (((2 * (0xff - ib) * (0xff - ba)) * 0x8081) >> 23));
                    }

                    if (a == 255) {
                        bottomLayer[i] = r | (ir << 16) | (ig << 8) | ib;
                    } else {
                        // With partial alpha, the top channels are scaled back by a/255 and added
                        // to the overlay results weighted by (255 - a)/255.
                        ra = (ra * a * 0x8081) >> 23;
                        ga = (ga * a * 0x8081) >> 23;
                        ba = (ba * a * 0x8081) >> 23;
                        a = 255 - a;
                        bottomLayer[i] = r |
                                       (ra + ((a * ir * 0x8081) >> 23)) << 16 |
                                       (ga + ((a * ig * 0x8081) >> 23)) << 8 |
                                       (ba + ((a * ib * 0x8081) >> 23));
                    }
                }
            }
        }
    }
}
