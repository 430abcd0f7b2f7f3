// Stand-in for ARCore's tracking (GoogleARCore): the session tracks once ARCore is installed and the camera allowed;
// the phone is held still at the session's origin, tilted down at the floor; the floor is a plane below it, found
// (device setting "arFloor": "found", the default) or never found ("none"), that rays cast at it hit; on a textured
// floor ("textured") a feature point on it is hit first when the cast's filter takes feature points.
using System;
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

    [Flags]
    public enum TrackableHitFlags
    {
        PlaneWithinPolygon = 1,
        FeaturePoint = 2,
        Default = PlaneWithinPolygon | FeaturePoint,
    }

    public class FeaturePoint : Trackable
    {
        internal static readonly FeaturePoint OnFloor = new FeaturePoint();
    }

    public class DetectedPlane : Trackable
    {
        internal static readonly DetectedPlane Floor = new DetectedPlane();

        /// <summary>
        /// The centre is fixed 1.2 below the origin, whereas ARCore reports the centre of the plane
        /// it is tracking.
        /// </summary>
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
        /// <summary>
        /// The pose is fixed, unlike ARCore's, which follows the phone every frame.
        /// </summary>
        public static Pose Pose => new Pose(Vector3.zero, Quaternion.Euler(40f, 0f, 0f));

        public static bool Raycast(Vector3 origin, Vector3 direction, out TrackableHit hitResult, float maxDistance = float.PositiveInfinity,
            TrackableHitFlags filter = TrackableHitFlags.Default)
        {
            hitResult = default;
            direction = direction.normalized;
            if (Session.Status != SessionStatus.Tracking || Device.Get("arFloor", "found") == "none" || direction.y >= 0f)
            {
                return false;
            }

            var floor = DetectedPlane.Floor;
            float distance = (floor.CenterPose.position.y - origin.y) / direction.y;
            if (distance < 0f || distance > maxDistance)
            {
                return false;
            }

            bool featurePoint = Device.Get("arFloor", "found") == "textured" && (filter & TrackableHitFlags.FeaturePoint) != 0;
            if (!featurePoint && (filter & TrackableHitFlags.PlaneWithinPolygon) == 0)
            {
                return false;
            }

            hitResult = new TrackableHit(new Pose(origin + direction * distance, floor.CenterPose.rotation), distance, featurePoint ? FeaturePoint.OnFloor : floor);
            return true;
        }
    }
}
