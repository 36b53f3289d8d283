using UnityEngine;

namespace Lanneza
{
    /// <summary>
    /// Roof view: moving the rig around the cube on the roof of a building instead of straight through it
    /// </summary>
    public partial class Animate
    {
        /// <summary>
        /// Prepares an animation around the roof: the rig circles in the horizontal plane around a pivot (the given point, or
        /// the middle between the start and the new position when none is given, which is half a circle around the cube) and turns
        /// along with it. The new rotation becomes the start rotation turned by the angle of that circle part, so at the end the user
        /// looks back to the side he came from.
        /// </summary>
        /// <param name="obj">Object to animate</param>
        /// <param name="newPosition">New position</param>
        /// <param name="newRotation">New rotation, replaced by the rotation at the end of the circle part</param>
        /// <param name="rotateAround">Pivot point (Vector3.zero: none given), replaced by the pivot at the height of the object;
        /// stays Vector3.zero when there is nothing to circle around (straight forward animation)</param>
        private static void RoofViewRotation(Transform obj, Vector3 newPosition, ref Vector3 newRotation, ref Vector3 rotateAround)
        {
            Vector3 startPos = obj.position;

            // Pivot in the plane of the rig
            Vector3 pivot = rotateAround == Vector3.zero ? (startPos + newPosition) * 0.5f : rotateAround;
            // The pivot is put at the rig's height so the circle is horizontal.
            pivot.y = startPos.y;

            Vector3 fromPivot = startPos - pivot;
            Vector3 toPivot = newPosition - pivot;
            fromPivot.y = 0;
            toPivot.y = 0;

            // A start or end on the pivot has no direction to measure an angle from. Leaving
            // rotateAround zero makes ToPosRot animate straight.
            if (fromPivot == Vector3.zero || toPivot == Vector3.zero)
            {
                Debug.LogWarning("Roof view rotation of " + obj.name + " has nothing to circle around, animating straight forward");
                rotateAround = Vector3.zero;
                return;
            }

            // Angle of the circle part between the start and the new position, signed the short way round
            float angle = Quaternion.Angle(Quaternion.LookRotation(fromPivot), Quaternion.LookRotation(toPivot));
            // Quaternion.Angle is unsigned, from 0 to 180. A positive cross y means a clockwise
            // turn seen from above, which is a positive yaw, so half a circle gives 180.
            if (Vector3.Cross(fromPivot, toPivot).y < 0)
                angle = -angle;

            // The yaw is multiplied on the left, so it is applied around world up, not the rig's
            // own up.
            newRotation = (Quaternion.Euler(0, angle, 0) * obj.rotation).eulerAngles;
            rotateAround = pivot;
        }
    }
}
