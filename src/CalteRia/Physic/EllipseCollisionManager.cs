/*
 * Decides whether an axis-aligned ellipse overlaps a circle or a second axis-aligned ellipse. It
 * works on the absolute center offsets, so only the first quadrant of the ellipse is tested. The
 * ellipse-ellipse overload rescales both axes so the second ellipse becomes a circle, then runs
 * the same tests as the ellipse-circle overload. Both overloads try cheap accept tests and a
 * bounding-box reject test first. Only after those does Iterate refine inner and outer polygons of
 * the quarter arc, using coefficients the constructor computes once.
 */
using System;

namespace CalteRia.Physic
{
    public class EllipseCollisionManager
    {
        /// <summary>
        /// Caps the subdivision steps in Iterate; the arc split at step k spans π/2^k, so the last
        /// step works on about 0.18 degrees.
        /// </summary>
        private const int MAX_ITERATIONS = 10;
        /// <summary>
        /// Created on the first read of Singleton and then reused.
        /// </summary>
        private static EllipseCollisionManager _singleton;
        private double[] innerPolygonCoef;
        private double[] outerPolygonCoef;

        public static EllipseCollisionManager Singleton
        {
            get
            {
                if (_singleton == null)
                {
                    _singleton = new EllipseCollisionManager();
                }
                return _singleton;
            }
        }

        /// <summary>
        /// With N = 4·2^k segments and Math.Acos(0.0) = π/2, each inner coefficient is
        /// 0.5/cos(2π/N) and each outer one is 0.5/cos²(π/N).
        /// </summary>
        private EllipseCollisionManager()
        {
            this.innerPolygonCoef = new double[MAX_ITERATIONS+1];
            this.outerPolygonCoef = new double[MAX_ITERATIONS+1];
            for (int iters = 0; iters <= MAX_ITERATIONS; iters++)
            {
                int numOfSegments = 4 << iters; // 4 * 2 ^ iters
                // Scaling the sum of two arc endpoints by this gives the ellipse point at their
                // middle parameter angle; at k = 1, N = 8 gives ≈ 0.7071, so (w,0) and (0,h) give
                // (0.7071w, 0.7071h), which lies on the ellipse.
                innerPolygonCoef[iters] = 0.5 / Math.Cos(4.0 * Math.Acos(0.0) / numOfSegments);
                // Scaling the sum of an endpoint and that middle point by this gives where their
                // tangents meet; at k = 1 it is ≈ 0.5858, turning (w,0) and (0.7071w, 0.7071h)
                // into (w, 0.4142h), which lies on the tangent x = w.
                outerPolygonCoef[iters] = 0.5 / (Math.Cos(2.0 * Math.Acos(0.0) / numOfSegments) * Math.Cos(2.0 * Math.Acos(0.0) / numOfSegments));
            }
        }

        /// <summary>
        /// Treats (x, y) as the circle center and rr as its squared radius, and works on the arc
        /// from c0 to c2. Each step splits the arc at ci and returns true once the circle touches
        /// the inner polygon. Otherwise it keeps the half whose outer polygon the circle may still
        /// reach. It returns false when the circle is more than r beyond the tangent at ci, or
        /// after MAX_ITERATIONS steps.
        /// </summary>
        private bool Iterate(double x, double y, double c0x, double c0y, double c2x, double c2y, double rr)
        {
            for (int iters = 1; iters <= MAX_ITERATIONS; iters++)
            {
                // ci is the ellipse point halving the current arc; each continue halves the arc,
                // which is why the coefficient index follows the step count.
                double cix = (c0x + c2x) * innerPolygonCoef[iters], ciy = (c0y + c2y) * innerPolygonCoef[iters];
                double dx = x - cix, dy = y - ciy, fx, fy, dfx, dfy, px, py, dpx, dpy;

                // test the distance to the inner polygon's center
                if (dx * dx + dy * dy <= rr)
                    return true;
                // test the line between inner polygon's control points
                dfx = c2x - cix;
                dfy = c2y - ciy;
                // Accepts when the center projects inside the chord from ci to c2 and lies either
                // on its inner side (non-negative cross product) or within r of it.
                if ((dx * dfx + dy * dfy >= 0.0) && (dx * dfx + dy * dfy <= dfx * dfx + dfy * dfy) &&
                    ((dy * dfx - dx * dfy >= 0.0) || rr * (dfx * dfx + dfy * dfy) >= (dy * dfx - dx * dfy) * (dy * dfx - dx * dfy)))
                    return true;
                // test the opposite line
                dpx = c0x - cix;
                dpy = c0y - ciy;

                // Same chord test toward c0, with the side sign flipped because this chord runs
                // the other way from ci.
                if ((dx * dpx + dy * dpy >= 0.0) && (dx * dpx + dy * dpy <= dpx * dpx + dpy * dpy) &&
                    ((dy * dpx - dx * dpy <= 0.0) || rr * (dpx * dpx + dpy * dpy) >= (dy * dpx - dx * dpy) * (dy * dpx - dx * dpy)))
                    return true;

                // calculate the corresponding outer polygon's vertex
                fx = (c0x + cix) * outerPolygonCoef[iters];
                fy = (c0y + ciy) * outerPolygonCoef[iters];
                // f is the outer vertex between c0 and ci; if the circle covers it, contact is
                // still possible on that half, so the arc shrinks to c0..ci.
                if ((fx - x) * (fx - x) + (fy - y) * (fy - y) < rr)
                {
                    c2x = cix;
                    c2y = ciy;
                    continue;

                }

                //opposite point
                px = cix - fx + cix;
                py = ciy - fy + ciy;

                // p = 2·ci − f mirrors f through ci onto the outer vertex on the ci..c2 side,
                // since both lie on the tangent at ci; covering p shrinks the arc to ci..c2.
                if ((px - x) * (px - x) + (py - y) * (py - y) < rr)
                {
                    c0x = cix;
                    c0y = ciy;
                    continue;

                }

                dfx = fx - cix;
                dfy = fy - ciy;
                // Goes on only if the center is inside the tangent at ci or within r of it;
                // otherwise the circle misses the outer polygon there.
                if ((dy * dfx - dx * dfy <= 0.0) || rr * (dfx * dfx + dfy * dfy) > (dy * dfx - dx * dfy) * (dy * dfx - dx * dfy))
                {
                    // A positive projection onto the tangent leads toward f and keeps c0..ci;
                    // otherwise it leads toward p and keeps ci..c2. The half is kept while the
                    // projection fits within the tangent segment or passes beyond f (or p).
                    if (dx * dfx + dy * dfy > 0.0)
                    {
                        if (Math.Abs(dx * dfx + dy * dfy) <= dfx * dfx + dfy * dfy ||
                           ((x - fx) * (c0x - fx) + (y - fy) * (c0y - fy) >= 0))
                        {
                            c2x = cix;
                            c2y = ciy;
                            continue;
                        }
                    }
                    else
                    {
                        if (-(dx * dfx + dy * dfy) <= dfx * dfx + dfy * dfy ||
                            (x - px) * (c2x - px) + (y - py) * (c2y - py) >= 0)
                        {
                            c0x = cix;
                            c0y = ciy;
                            continue;
                        }
                    }
                }

                return false;
            }

            return false;
        }
        /// <summary>
        /// Multiplying x by h1 and y by w1 turns the second ellipse into a circle of radius w1·h1
        /// and the first into semi-axes w0·h1 and h0·w1; e.g. w1 = 2, h1 = 1 leaves x as is and
        /// doubles y, giving radius 2.
        /// </summary>
        public bool Collide(double x0, double y0, double w0, double h0,
                            double x1, double y1, double w1, double h1)
        {
            //ellipse-ellipse

            double dx = Math.Abs(x1 - x0) * h1;
            double dy = Math.Abs(y1 - y0) * w1;

            w0 *= h1;
            h0 *= w1;

            double r = (w1) * (h1);
            double rr = r * r;

            // && binds tighter than ||, so the last two lines form one test: the center lies
            // within r of the edge from (0,h0) to (w0,0) and projects inside it.
            if ((dx * dx + (h0 - dy) * (h0 - dy) <= rr) ||
                ((w0 - dx) * (w0 - dx) + dy * dy <= rr) ||
                (dx * h0 + dy * w0 <= w0 * h0) ||
                ((dx * h0 + dy * w0 - w0 * h0) * (dx * h0 + dy * w0 - w0 * h0) <= rr * (w0 * w0 + h0 * h0)) &&
                (dx * w0 - dy * h0 >= -h0 * h0 && dx * w0 - dy * h0 <= w0 * w0))
                return true;

            // Rejects when the circle misses the rectangle [0,w0]×[0,h0], using the corner
            // distance only when the center lies past both sides; Iterate then starts on the arc
            // from (w0,0) to (0,h0).
            if ((((dx - w0) * (dx - w0) + (dy - h0) * (dy - h0) > rr) &&
                   ((dx > w0) || (dy - r > h0)) &&
                    ((dy > h0) || (dx - r > w0))) ||
                   !Iterate(dx, dy, w0, 0.0, 0.0, h0, rr))
                return false;

            return true;
        }

        /// <summary>
        /// Same tests without rescaling; w and h reach from the center to the vertices (w,0) and
        /// (0,h).
        /// </summary>
        public bool Collide(double x0, double y0, double w, double h,
                            double x1, double y1, double r)
        {
            // Ellipse-circle

            double dx = Math.Abs(x1 - x0);
            double dy = Math.Abs(y1 - y0);

            double rr = r * r;

            // For w = 4, h = 2 and center offset (1,1), the inscribed-diamond test passes because
            // 1·2 + 1·4 = 6 ≤ 8.
            if ((dx * dx + (h - dy) * (h - dy) <= rr) ||
               ((w - dx) * (w - dx) + dy * dy <= rr) ||
               (dx * h + dy * w <= w * h) ||
               ((dx * h + dy * w - w * h) * (dx * h + dy * w - w * h) <= rr * (w * w + h * h)) &&
                   (dx * w - dy * h >= -h * h && dx * w - dy * h <= w * w))
                return true;

            // For w = 4, h = 2, r = 1 and offset (6,1), the corner distance² is 5 > 1 and dx − r =
            // 5 > 4, so the circle is rejected without calling Iterate.
            if ((((dx - w) * (dx - w) + (dy - h) * (dy - h) > rr) &&
                   ((dx > w) || (dy - r > h)) &&
                   ((dy > h) || (dx - r > w))) || !Iterate(dx, dy, w, 0.0, 0.0, h, rr))
                return false;

            return true;
        }

    }
}
