// Stand-in for Google ARCore's permission and install API (GoogleARCore): answers per the device settings
// "cameraPermission", "arcore" and "arcoreInstall"; every task completes on the next frame.
using System;
using Stubs;
using UnityEngine;

namespace GoogleARCore
{
    public enum ApkAvailabilityStatus
    {
        UnknownError,
        UnknownChecking,
        UnknownTimedOut,
        UnsupportedDeviceNotCapable,
        SupportedNotInstalled,
        SupportedApkTooOld,
        SupportedInstalled
    }

    public enum ApkInstallationStatus
    {
        Uninitialized,
        Requested,
        Success,
        Error,
        ErrorDeviceNotCompatible,
        ErrorAndroidVersionNotSupported,
        ErrorUserDeclined
    }

    public struct AndroidPermissionsRequestResult
    {
        public bool IsAllGranted { get; internal set; }
    }

    public class AsyncTask<T>
    {
        readonly Func<T> _work;
        readonly int _frame;
        Action<T> _then;

        internal AsyncTask(Func<T> work)
        {
            _work = work;
            _frame = Time.frameCount;
            Engine.OnUpdate += Tick;
        }

        public bool IsComplete { get; private set; }
        public T Result { get; private set; }

        void Tick()
        {
            if (Time.frameCount == _frame) return;
            Engine.OnUpdate -= Tick;
            Result = _work();
            IsComplete = true;
            _then?.Invoke(Result);
        }

        public CustomYieldInstruction WaitForCompletion() => new Completion(this);

        public void ThenAction(Action<T> action)
        {
            if (IsComplete) action(Result);
            else _then += action;
        }

        sealed class Completion : CustomYieldInstruction
        {
            readonly AsyncTask<T> _task;

            public Completion(AsyncTask<T> task) { _task = task; }

            public override bool keepWaiting => !_task.IsComplete;
        }
    }

    // The game asks only for the camera, so every permission name is the "cameraPermission" setting.
    public static class AndroidPermissionsManager
    {
        public static bool IsPermissionGranted(string permissionName) => Device.Get("cameraPermission", "ask") == "granted";

        public static AsyncTask<AndroidPermissionsRequestResult> RequestPermission(string permissionName) =>
            new AsyncTask<AndroidPermissionsRequestResult>(() =>
            {
                bool granted = Device.Get("cameraPermission", "ask") != "deny";
                if (granted) Device.Set("cameraPermission", "granted");
                return new AndroidPermissionsRequestResult { IsAllGranted = granted };
            });
    }

    public static partial class Session
    {
        public static AsyncTask<ApkAvailabilityStatus> CheckApkAvailability() =>
            new AsyncTask<ApkAvailabilityStatus>(() => Enum.Parse<ApkAvailabilityStatus>(Device.Get("arcore", nameof(ApkAvailabilityStatus.UnsupportedDeviceNotCapable))));

        /// <summary>
        /// userRequested is ignored in this stub, and the outcome comes only from the
        /// "arcoreInstall" setting. In ARCore, the flag tells whether the user asked for the
        /// install.
        /// </summary>
        public static AsyncTask<ApkInstallationStatus> RequestApkInstallation(bool userRequested) =>
            new AsyncTask<ApkInstallationStatus>(() =>
            {
                var status = Enum.Parse<ApkInstallationStatus>(Device.Get("arcoreInstall", nameof(ApkInstallationStatus.Success)));
                if (status == ApkInstallationStatus.Success) Device.Set("arcore", nameof(ApkAvailabilityStatus.SupportedInstalled));
                return status;
            });
    }
}
