/*
 * Declares an interface exposing a Spine Skeleton, a LateUpdate call and three UpdateBonesDelegate
 * events.
 */
using Spine;

public interface ISkeletonAnimation {
    event UpdateBonesDelegate UpdateLocal;
    event UpdateBonesDelegate UpdateWorld;
    event UpdateBonesDelegate UpdateComplete;
    void LateUpdate();
    Skeleton Skeleton { get; }
}
