/*
 * Describes a path that starts at the object's position. GetPositionAtRatio advances EndOffset *
 * ratio along X and displaces the point sideways, in Z or in Y, by the curve's value at that
 * ratio. In the editor, RenderEditor samples the path between consecutive curve keys, draws it as
 * red segments and grows _selectionZone to cover every sampled point, which GetSelectionZone then
 * returns.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Attributes;
using CalteRia.Graphics;
using CalteRia.Helper;
using CalteRia.Messaging;
using CalteRia.Scene;
using CalteRia.Types;
using System.ComponentModel;
using System.Linq;

namespace CalteRia.GameObject
{
    [DirectInstance]
    public class CurveObject : GameObject2d
    {
        [GameObjectAttributes]
        [Category("Curve")]
        public SyrirenCurve Curve { get; set; } = new SyrirenCurve();

        [GameObjectAttributes]
        [Category("Curve")]
        public float EndOffset { get; set; } = 10.0f;

        [GameObjectAttributes]
        [Category("Curve")]
        [Description("Displacement is done in Z or in Y")]
        public bool PathInZ { get; set; } = true;

        private Rectangle _selectionZone;

        public override Rectangle GetSelectionZone()
        {
            return _selectionZone;
        }

        public Vector3 GetPositionAtRatio(float ratio)
        {
            Vector3 resultposition = Position;

            // The curve value is recentred so that 0.5 gives no side displacement and 0 or 1 give
            // -1 or +1. The side offset is that value times a quarter of EndOffset. With EndOffset
            // 10 and a curve value of 0.75 at ratio 0.5, the result is Position + (5, 0, 1.25) in
            // Z mode or Position + (5, -1.25, 0) in Y mode.
            float pathCurveRatio = Curve.Evaluate(ratio) - 0.5f;
            pathCurveRatio *= 2.0f;
            if (PathInZ)
                resultposition += new Vector3(EndOffset * ratio, 0, pathCurveRatio * (EndOffset * 0.25f));
            else
                resultposition += new Vector3(EndOffset * ratio, -pathCurveRatio * (EndOffset * 0.25f), 0);

            return resultposition;
        }

        //------------------------------------------------
        // we render the curve, just for editor
        //------------------------------------------------
        public override void RenderEditor()
        {
            // render it
            base.RenderEditor();

            Renderer renderer = Renderer.Singleton;

            Vector3 lastStep = Vector3.Zero;
            // The zone is rebuilt on each editor render, so it reflects only the path as last
            // drawn. With fewer than two keys it stays empty, and the text is placed at the
            // projected origin.
            _selectionZone = new Rectangle();

            for (int i = 0;  i < Curve.KeyCollection.Count - 1; i++)
            {
                SyrirenCurveKey key = Curve.KeyCollection[i];
                SyrirenCurveKey nextKey = Curve.KeyCollection[i + 1];

                float step = key.Position;
                // Each span between two keys is split into 20 equal steps, and the key positions
                // are used directly as ratios for GetPositionAtRatio.
                int nb = 20;
                float stepinc = (nextKey.Position - key.Position);
                stepinc /= nb;

                for (int j = 0; j < nb; j++)
                {
                    Vector3 startPos = GetPositionAtRatio(step);
                    Vector3 endPos = GetPositionAtRatio(step + stepinc);

                    // While the zone is still empty, the first point only sets its corner; later
                    // points are merged in with Union.
                    if (_selectionZone.IsEmpty)
                    {
                        _selectionZone.X = (int)SyrirenMath.To2D(startPos).X;
                        _selectionZone.Y = (int)SyrirenMath.To2D(startPos).Y;
                    }
                    else
                    {
                        _selectionZone = SyrirenMath.Union(_selectionZone, SyrirenMath.To2D(startPos));
                    }
                    _selectionZone = SyrirenMath.Union(_selectionZone, SyrirenMath.To2D(endPos));

                    renderer.DrawLine(SyrirenMath.To2D(startPos), SyrirenMath.To2D(endPos), Color.Red, 0);
                    lastStep = endPos;
                    step += stepinc;
                }           
            }
            if (Selected)
                renderer.DrawText(0, SyrirenMath.To2D(lastStep), lastStep.ToString(), Color.White, Color.Black);
        }
    }
}
