using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Lanneza
{
    /// <summary>
    /// Tying some settings to an object (camera/observer/...)
    /// </summary>
    public partial class Animate
    {
        /// <summary>
        /// Is any of the animations still going on?
        /// </summary>
        public static bool animating = false;

        /// <summary>
        /// With that, we can use a fading formula (s-curve or so) instead of 'linear' interpolation
        /// </summary>
        public static float percentage;

        /// <summary>
        /// Direction to turn around the cube on the roof if nescescary
        /// </summary>
        public enum Direction { None, Left, Right };

        /// <summary>
        /// Keep a list of all animating objects so you won't start an animation twice.
        /// </summary>
        public static Dictionary<Transform, bool> animatingObjects = new Dictionary<Transform, bool>();


        /// <summary>
        /// Animate an object by setting the position and rotation;
        /// </summary>
        /// <param name="obj">Objec to animate</param>
        /// <param name="newPosition">New position</param>
        /// <param name="newRotation">New Rotation</param>
        /// <param name="duration">Animation time</param>
        /// <param name="rotateAround">Pivot point to rotate around if necessary</param>
        /// <returns>Corutine until animation is complete</returns>
        public static IEnumerator ToPosRot(Transform obj, Vector3 newPosition, Vector3 newRotation, float duration, Vector3 rotateAround = new Vector3(), Direction rotateDir = Direction.None, Transform lookAtTarget = null)
        {
            // A second start for the same object sets the running one's flag to cancelled. It then
            // waits until that coroutine has removed its entry, so the start pose below is read
            // from wherever the old animation stopped.
            if (animatingObjects.ContainsKey(obj))
            {
                Debug.LogWarning("Wanted to start the animation of " + obj.name + " to position " + newPosition + ", but it's already animating. Cancel the old one");
                animatingObjects[obj] = true;

                // Wait on the next frame so the old anim is over!
                while (animatingObjects.ContainsKey(obj))
                    yield return null;
            }

            float currentAniTime = 0;
            percentage = 0;
            // The start pose is taken after the wait. Every step interpolates from it instead of
            // from the current pose, so a slow frame does not add up error.
            Vector3 startPos = obj.position; // remember starting position
            Quaternion startRot = obj.rotation; // and starting rotation

            // Rotate the roof, a bit more difficult
            if (rotateDir != Direction.None)
                RoofViewRotation(obj, newPosition, ref newRotation, ref rotateAround);

            // Calculate rotation and distance to animate
            float distance = Vector3.Distance(obj.position, newPosition);
            // Measured after RoofViewRotation may have replaced newRotation. For a rotate-around
            // animation it is also the full angle the rig turns.
            float rotationDifference = Quaternion.Angle(obj.rotation, Quaternion.Euler(newRotation));

            float lookatRotationDifference = 0;

            // Measured once at the start; AnimateWithLookAt only eases toward the target when this
            // is over 2 degrees.
            if (lookAtTarget != null)
            {
                // We make a rotation we want to look at the target with (for comparison sake), 
                // so we can further determine the behaviour from that.
                Quaternion lookAtTargetRotation = Quaternion.LookRotation(lookAtTarget.position - obj.position, lookAtTarget.up);
                lookatRotationDifference = Quaternion.Angle(lookAtTargetRotation, obj.rotation);
            }

            Debug.Log(string.Format("We want to start animating: " +
                    "\r\n                {0}({1})" +
                    "\r\n                newPos: {2}" +
                    "\r\n                newRot : {3}" +
                    "\r\n                duration : {4}" +
                    "\r\n                rotateAround : {5}" +
                    "\r\n                rotateDir : {6}" +
                    "\r\n                lookAt: {7}" +
                    "\r\n                lookAtName: {8}" +
                    "\r\n                Distance: {9}",
                    obj.name, obj.position, newPosition, newRotation, duration, rotateAround, rotateDir, lookAtTarget != null ? lookAtTarget.position.ToString() : "Null", lookAtTarget != null ? lookAtTarget.name : "Null", distance));

            animating = true;
            // Add throws if the key is still present, so the old entry must be gone before this
            // point.
            animatingObjects.Add(obj, false);


            // Under 1 unit and 1 degree the flag is set at once, so the loop breaks on its first
            // pass without moving the object, and the cancel warning below is logged.
            if (distance < 1 && rotationDifference < 1)
            {
                Debug.Log("Don't animate, close enough");
                animatingObjects[obj] = true;
            }

            // The first step runs one frame later, after the caller has resumed.
            yield return null;

            while (true)
            {

                // Checked before each step, so a cancelled object keeps the pose of the last step
                // applied.
                if (animatingObjects[obj])
                {
                    break;
                }


                //Calculate percentage
                float normalizedTime = currentAniTime / duration; // 0..1

                // Eased from the unclamped time, for example t 0.25 gives about 0.146 and t 0.5
                // gives 0.5. Past 1 the curve falls back, with t 1.5 giving 0.5, which is why
                // percentage is forced to 1 below.
                float easedPercentage = SineEaseInOutPercentage(normalizedTime);
                percentage = easedPercentage;

                if (debug)
                    Debug.DrawLine(Vector3.forward * normalizedTime, Vector3.forward * normalizedTime + Vector3.up * easedPercentage, Color.green, duration * 2);

                // A frame that overshoots the duration clamps to 1, so the last step is always a
                // full step onto the target.
                normalizedTime = Mathf.Clamp(normalizedTime, 0f, 1f);

                // Fixes rotation bug when normalizedTime goes > 1! The last step lands on the target
                bool done = Mathf.Approximately(normalizedTime, 1f);
                if (done)
                    percentage = 1;


                // One simple straight forward animation
                if (rotateAround == Vector3.zero && lookAtTarget == null)
                {
                    AnimateStraightForward(obj, newPosition, newRotation, startPos, startRot);
                }
                // Or animate with a rotation
                else
                {
                    // First calculate the rotation
                    if (rotateAround != Vector3.zero)
                        AnimateWithRotateAround(obj, rotateAround, rotateDir, startPos, startRot, rotationDifference, newPosition);

                    // Initiating lookAt
                    else if (lookAtTarget != null)
                        AnimateWithLookAt(obj, newPosition, lookAtTarget, startPos, startRot, newRotation, lookatRotationDifference);
                }

                // Tested after the step is applied, so the final pose is written before the loop
                // ends.
                if (done)
                    break;

                // Time is frame time, so the number of steps depends on the frame rate, for
                // example 1 second at 60 fps is about 60 steps.
                currentAniTime += Time.deltaTime;

                yield return null;
            }



            // The flag is true for a cancelled animation and also for one skipped as close enough.
            if (animatingObjects[obj])
            {
                Debug.LogWarning("Stopped the animation of " + obj.name + " because it was cancelled. Stopped at " + currentAniTime);
            }

            if (animatingObjects.ContainsKey(obj))
                animatingObjects.Remove(obj);

            // animating is shared by every object and only turns false when none is left in the
            // list.
            if (animatingObjects.Count == 0)
                animating = false; // Animation done, ready for new

        }

        /// <summary>
        /// With roof view, the user is always looking to the path the camerarig is taking starting with the "vale" of the building
        /// the user is leaving.
        /// When stopping with the rotation, the user will be looking to the point from which he came.
        /// </summary>
        /// <param name="obj">Object to animate</param>
        /// <param name="newPosition">New position</param>
        /// <param name="newRotation">New rotation</param>
        /// <param name="startPos">What was the starting position</param>
        /// <param name="startRot">What was the starting rotation</param>
        private static void AnimateStraightForward(Transform obj, Vector3 newPosition, Vector3 newRotation, Vector3 startPos, Quaternion startRot)
        {
            //Simplest solution is lerp between both
            obj.position = Vector3.Lerp(startPos, newPosition, percentage);
            // Vector3.Lerp and Quaternion.Lerp both clamp percentage to 0..1.
            obj.rotation = Quaternion.Lerp(startRot, Quaternion.Euler(newRotation), percentage);
        }

        /// <summary>
        /// Animate with a rotation around a specific point
        /// </summary>
        /// <param name="obj">Object to animate</param>
        /// <param name="rotateAround">Point to rotate around</param>
        /// <param name="rotateDir">Direction to rotate (left/right)</param>
        /// <param name="startPos">What was the starting position</param>
        /// <param name="startRot">What was the starting rotation</param>
        /// <param name="rotationDifference">How much the rig needs to rotate</param>
        /// <param name="newPosition">New position (for better y))</param>
        private static void AnimateWithRotateAround(Transform obj, Vector3 rotateAround, Direction rotateDir, Vector3 startPos, Quaternion startRot, float rotationDifference, Vector3 newPosition)
        {
            // Instead of changing position or rotation first, we change both, so we don't get odd movements
            obj.position = startPos;
            // Going back to the start pose each frame and turning by the whole angle so far makes
            // the turn absolute. For example, 90 degrees at percentage 0.5 is 45 degrees from the
            // start.
            obj.rotation = startRot;

            // Rotate the building
            if (rotateDir == Direction.Left)
                obj.RotateAround(rotateAround, Vector3.up, rotationDifference * percentage);
            else if (rotateDir == Direction.Right)
                obj.RotateAround(rotateAround, Vector3.up, -rotationDifference * percentage);

            // Get the y from the required y, we don't trust the RotateAround function to give us the correct y.
            float nextY = Mathf.Lerp(startPos.y, newPosition.y, percentage);

            // x and z follow the circle, while the height moves in a straight line from the start
            // y to the new y.
            obj.position = new Vector3(obj.position.x, nextY, obj.position.z);
        }

        /// <summary>
        /// Animate along with a lookat path following a target.
        /// </summary>
        /// <param name="obj">Object to animate</param>
        /// <param name="newPosition">New position</param>
        /// <param name="lookAtTarget">Target to follow</param>
        /// <param name="startPos">What was the starting position</param>
        /// <param name="startRot">What was the starting rotation</param>
        /// <param name="newRotation">New rotation</param>
        /// <param name="lookatRotationDifference">When should lookat 'stop'?</param>
        private static void AnimateWithLookAt(Transform obj, Vector3 newPosition, Transform lookAtTarget, Vector3 startPos, Quaternion startRot, Vector3 newRotation, float lookatRotationDifference)
        {
            // Exponent of the ease-out curve applied to the rotation below.
            float exponentValue = 10;

            // remember old position

            Vector3 oldPos = obj.position;

            // Interpolate position (we start here, just like the original function did)
            obj.position = Vector3.Lerp(startPos, newPosition, percentage);



            // This overwrites the shared percentage. The position above used the value before the
            // reshaping, and ToPosRot recomputes it next frame. For example, 0.2 becomes 1 -
            // 0.8^10, about 0.89, so the rotation leads the position.
            if (debug)
            {
                alternateDebugColor = !alternateDebugColor;
                Debug.DrawLine(oldPos, newPosition, alternateDebugColor ? Color.red : Color.blue, 5);
            }


            // Calculate me some speed! 

            // To smooth it at the end so not at jerk the rotation at the end, we use this exponential formula
            // The percentage values will be approx 0 ... 1
            percentage = 1 - Mathf.Pow(1 - percentage, exponentValue);



            // The scale the percentage back to 0...1 too (for the beginning)
            // The general formula: if 0 < a < 1, then 1 - pow(1-a, x) will never reach 1, the end result will be big though
            // This end value (big) is necessary for normalizing the rotation, there is probably a more elegant formula but it allows us to have weird in/out results
            float end = (1 - Mathf.Pow(0.02f, exponentValue));

            // This inversed factor brings the value back to 0 ... 1
            float normalizationFactor = 1 / (end);

            // Hmm, crude fix, but when it gets really close, the factor got 'undefined' (NaN, infinity), this was temporary fix
            if (normalizationFactor == float.NaN || normalizationFactor == float.NegativeInfinity || normalizationFactor == float.PositiveInfinity)
                normalizationFactor = 1;

            // Normalize percentages
            percentage = percentage * normalizationFactor;

            // Clamp it between 0 & 1, because sometimes it isn't 100% sure...
            percentage = Mathf.Clamp(percentage, 0, 1);


            // Rotate lookAt, normal up    
            Quaternion lookAtTargetRotation = Quaternion.LookRotation(lookAtTarget.position - obj.position, lookAtTarget.up);

            // With a start within 2 degrees of facing the target, the rig snaps to the live look
            // rotation every frame instead of easing.
            Quaternion nextLookAtRotation = lookAtTargetRotation;

            // Check for a bug: rig rotated if camera is straight forward & lookat falls back to original values
            // Try to fix it by not rotating if the rotationdifference is really small
            if (lookatRotationDifference > 2) // bigger than 2 degrees
                nextLookAtRotation = Quaternion.Lerp(startRot, lookAtTargetRotation, percentage); // start near lookat, no alternative for me

            obj.rotation = nextLookAtRotation;
        }

        /// <summary>
        /// Animate along two paths, first a lookat path following a target, than a stright forward path.
        /// </summary>
        /// <param name="obj">Object to animate</param>
        /// <param name="newPosition">New position</param>
        /// <param name="newRotation">New rotation</param>
        /// <param name="startPos">What was the starting position</param>
        /// <param name="startRot">What was the starting rotation</param>
        /// <param name="lookAtTarget">Target to follow</param>
        private static void OrbitLookatAnimation(Transform obj, Vector3 newPosition, Vector3 newRotation, Vector3 startPos, Quaternion startRot, Transform lookAtTarget)
        {
            Quaternion nextRot = Quaternion.Lerp(startRot, Quaternion.Euler(newRotation), percentage);
            Vector3 nextPos = Vector3.Lerp(startPos, newPosition, percentage);

            // Calculate me some speed!
            Quaternion lookAtTargetRotation = nextRot;
            // With smoothing! (It might start to go up, then again down..., to prevent that, add smoothing)
            float smoothPercentage = Mathf.Clamp(2 * percentage, 0, 1); // the 2 * is to speed it up a bit, it was a bit slow)
            if (smoothPercentage < 1)
                nextRot = Quaternion.Lerp(nextRot, lookAtTargetRotation, smoothPercentage);
            else
                nextRot = lookAtTargetRotation;

            obj.position = nextPos;
            obj.rotation = nextRot;
        }

        /// <summary>
        /// Animate an object by following a Transform(targetObj).
        /// </summary>
        /// <param name="obj">Objec to animate</param>
        /// <param name="targetObj">Transform to animate to</param>
        /// <param name="animationTime">Animation time</param>
        /// <returns>Corutine until animation is complete</returns>
        public static IEnumerator ToTarget(Transform obj, Transform targetObj, float animationTime)
        {
            // The start pose is read again after any cancelled animation has ended.
            Vector3 startPos = Vector3.zero;
            Quaternion startRot = Quaternion.identity;
            float currentAniTime = 0;

            // Same cancel handshake as ToPosRot: set the flag, then wait for the old coroutine to
            // remove its entry.
            if (animatingObjects.ContainsKey(obj))
            {
                Debug.Log("Called animation for " + obj.name + ", cancelling old animation");
                animatingObjects[obj] = true;
                while (animatingObjects.ContainsKey(obj))
                    yield return null;
            }


            animating = true;
            animatingObjects.Add(obj, false);


            currentAniTime = 0; // Reset for new animation

            startPos = obj.position; // remember starting position
            startRot = obj.rotation; // and starting rotation

            Debug.Log("Starting animation of " + obj.name + " from " + obj.position + " to " + targetObj.position + ", animatingObjects size:" + animatingObjects.Count);

            // The target's current position and rotation are read every frame, so a moving target
            // is followed.
            while (currentAniTime < animationTime)
            {
                if (animatingObjects[obj])
                {
                    Debug.Log("Cancelling animation of " + obj.name);
                    break;
                }

                // First of all calculate new position between 2 path points, 
                // use a straight line formula
                Vector3 newPos = Vector3.Lerp(startPos, targetObj.position, (currentAniTime / animationTime));

                // Calculate the rotation ... where to look at
                Quaternion newRot = Quaternion.Lerp(startRot, targetObj.rotation, (currentAniTime / animationTime));

                // The calculated position and rotation will be used to set to the animated object
                // This will then be repeated in the next part of the while loop, until the distance is traveled.
                obj.position = newPos;
                obj.rotation = newRot;

                currentAniTime += Time.deltaTime;

                yield return null;
            }


            // Snaps to the target only when time ran out; a cancelled animation stays where it
            // stopped.
            if (currentAniTime >= animationTime)
            {
                // At the end of the while loop; the distance is 'traveled'
                // Rotate the object the rest of the angles (at the end of path)
                obj.position = targetObj.position;
                obj.rotation = targetObj.rotation;
            }

            animatingObjects.Remove(obj);
            if (animatingObjects.Count == 0)
                animating = false;

            Debug.Log("Animation of " + obj.name + " is done, remove from list. New list size: " + animatingObjects.Count);

            // When all objects are done animating, animating will be false.
        }

        /// <summary>
        /// True from the start of an animation until its coroutine removes the entry, including
        /// while it is cancelled but not yet ended.
        /// </summary>
        public static bool IsAnimating(Transform obj)
        {
            return animatingObjects.ContainsKey(obj);
        }

        /// <summary>
        /// Sine ease in out formula to give a percentage of (0..1) watch out out when t is 1 or close!! NaN result!
        /// Only t as parameter because all the others are results from the calculation of this function.
        /// </summary>
        /// <param name="t">Basically the percentage normalized to (0..1)</param>
        /// <returns>sine ease percentage from 0 to 1 (0 will probably result into 7.105427E-15 though, have to check for that value and change it to 0... weird bug)</returns>
        public static float SineEaseInOutPercentage(float t)
        {
            // S-curve through 0 at t 0, 0.5 at t 0.5 and 1 at t 1, symmetric around the middle.
            return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1);
        }

        private static bool debug = false;
        private static bool alternateDebugColor = false;


    }


}
