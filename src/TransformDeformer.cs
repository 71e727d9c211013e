/*
 * Dents a car by shifting a set of transforms away from their rest positions on impact, then caps
 * each offset in the next LateUpdate. Initialize must run first, since it stores the rest local
 * positions that Fix restores. TempFix saves the dented positions and shows the rest pose, and
 * RevertFix puts the dents back.
 */
using UnityEngine;

public class TransformDeformer : MonoBehaviour
{

    Transform[] Objects;
    Vector3[] DefaultPositions;

    Vector3[] currentPos;

    public const float MaxDeformation = 0.125f;
    /// <summary>
    /// The square of MaxDeformation, 0.125 squared, so offset lengths are compared without a square
    /// root.
    /// </summary>
    public const float MaxSqrDeformation = 0.015625f;
    public const float StrengthConstant = 300;

    public const float distanceMultiplier = 6;
    public void Initialize(Transform[] Transforms)
    {
        Objects = Transforms;
        DefaultPositions = new Vector3[Objects.Length];
        for (int i = 0; i < Objects.Length; i++)
        {
            DefaultPositions[i] = Objects[i].localPosition;
        }
    }

    public void Fix()
    {
        for (int i = 0; i < Objects.Length; i++)
        {
            Objects[i].localPosition = DefaultPositions[i];
        }
        currentPos = null;
    }
    public void TempFix()
    {
        currentPos = new Vector3[Objects.Length];
        for (int i = 0; i < Objects.Length; i++)
        {
            currentPos[i] = Objects[i].localPosition;
            Objects[i].localPosition = DefaultPositions[i];
        }
    }
    public void RevertFix()
    {
        if (currentPos == null)
            return;
        for (int i = 0; i < Objects.Length; i++)
        {
            Objects[i].localPosition = currentPos[i];
        }
        currentPos = null;
    }
    bool updated = true;

    public void Impact(Vector3 position, Vector3 forceVector, float forceVectorMagnitude)
    {
        // Force is divided by 300 and clamped to 0..1.
        forceVectorMagnitude /= StrengthConstant;
        forceVectorMagnitude = Mathf.Clamp01(forceVectorMagnitude);
        updated = false;
        for (int i = 0; i < Objects.Length; i++)
        {
            Vector3 relativePos = Objects[i].parent.InverseTransformPoint(position); 
            Vector3 transformedForceVector = Objects[i].parent.InverseTransformVector(forceVector);
            // Falloff weight is 1 minus (squared distance times 6 divided by scaled force),
            // clamped to 0..1 by Lerp. E.g. force 150 scales to 0.5, so a transform 0.2 away gets
            // 1 - 0.04*6/0.5 = 0.52 and moves 0.26 times the local force vector.
            Objects[i].localPosition += transformedForceVector * forceVectorMagnitude * Mathf.Lerp(1, 0, (relativePos - Objects[i].localPosition).sqrMagnitude * distanceMultiplier / forceVectorMagnitude);
        }
    }
    private void LateUpdate()
    {
        if (updated)
            return;
        for (int i = 0; i < Objects.Length; i++)
        {
            Vector3 relativePos = Objects[i].localPosition - DefaultPositions[i];
            // Offsets longer than 0.125 are scaled back to exactly 0.125 in the same direction.
            if(relativePos.sqrMagnitude > MaxSqrDeformation)
            {
                relativePos.Normalize();
                relativePos = relativePos * MaxDeformation;
                Objects[i].localPosition = relativePos + DefaultPositions[i];
            }
        }
        updated = true;
    }
}
