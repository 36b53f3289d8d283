/*
 * Each LateUpdate, eases this object's rotation toward the yaw of the first active source
 * transform, keeping its pitch at xRotation and its roll at zero.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class CopyRotation : MonoBehaviour
{
    [SerializeField]
    private List<Transform> fromRotationObject = new List<Transform>();
    public float speed;
    [SerializeField]
    private bool lookDownRotation = true;

    public float xRotation;

    // Called every frame
    public void LateUpdate()
    {
        // Sources are checked in list order, so the first one active in the hierarchy wins.
        var activeTransform = fromRotationObject.Where(x => x.gameObject.activeInHierarchy).FirstOrDefault();
        if (activeTransform == null)
            return; // Active from object not found

        // A dot product above 0.7 means the source faces within about 45 degrees of straight down;
        // the rotation is then left as it is.
        if (lookDownRotation && Vector3.Dot(activeTransform.forward, Vector3.down) > 0.7f)
        {
            return;
        }

        Vector3 oldVector = new Vector3(xRotation, activeTransform.rotation.eulerAngles.y, 0);
        // Quaternion.Lerp clamps its factor, so for example speed 5 at 60 fps moves about 8% of
        // the way each frame, and a factor above 1 snaps to the target.
        transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(oldVector), Time.deltaTime * speed);
    }
}
