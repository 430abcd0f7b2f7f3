// Stand-in for ARCore's tracking (GoogleARCore): the session tracks once ARCore is installed and the camera allowed;
// the phone is held still at the session's origin, tilted down at the floor; the floor is a plane below it, found
// (device setting "arFloor": "found", the default) or never found ("none"), that rays cast at it hit.
using Stubs;
using UnityEngine;

namespace GoogleARCore
{
    public enum SessionStatus
    {
        Tracking,
        ErrorApkNotAvailable,
        ErrorPermissionNotGranted
    }

    public static partial class Session
    {
        public static SessionStatus Status
        {
            get
            {
                if (Device.Get("arcore", "") != nameof(ApkAvailabilityStatus.SupportedInstalled))
                {
                    return SessionStatus.ErrorApkNotAvailable;
                }
                return AndroidPermissionsManager.IsPermissionGranted("android.permission.CAMERA") ? SessionStatus.Tracking : SessionStatus.ErrorPermissionNotGranted;
            }
        }
    }

    public abstract class Trackable
    {
    }

    public class DetectedPlane : Trackable
    {
        internal static readonly DetectedPlane Floor = new DetectedPlane();

        public Pose CenterPose => new Pose(new Vector3(0f, -1.2f, 0f), Quaternion.identity);
    }

    public struct TrackableHit
    {
        public Pose Pose { get; }
        public float Distance { get; }
        public Trackable Trackable { get; }

        internal TrackableHit(Pose pose, float distance, Trackable trackable)
        {
            Pose = pose;
            Distance = distance;
            Trackable = trackable;
        }
    }

    public static class Frame
    {
        public static Pose Pose => new Pose(Vector3.zero, Quaternion.Euler(40f, 0f, 0f));

        public static bool Raycast(Vector3 origin, Vector3 direction, out TrackableHit hitResult, float maxDistance = float.PositiveInfinity)
        {
            hitResult = default;
            direction = direction.normalized;
            if (Session.Status != SessionStatus.Tracking || Device.Get("arFloor", "found") != "found" || direction.y >= 0f)
            {
                return false;
            }

            var floor = DetectedPlane.Floor;
            float distance = (floor.CenterPose.position.y - origin.y) / direction.y;
            if (distance < 0f || distance > maxDistance)
            {
                return false;
            }

            hitResult = new TrackableHit(new Pose(origin + direction * distance, floor.CenterPose.rotation), distance, floor);
            return true;
        }
    }
}
