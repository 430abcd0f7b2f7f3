/*
 * Stores a vehicle's run as timed frames of track-relative position, rotation and steering. It can
 * save these to and load them from a binary stream, and replay them onto a vehicle. Frames come
 * either from RecordFrame during a race or from a file or byte array. GetFrameForTime blends the
 * two frames around a race time, and ApplyToVehicle maps the result back into world space.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

class VehicleRecording
{
    public string VehicleName { get; private set; }
    /// <summary>
    /// Loading rejects any other value, so a change to the frame layout needs a new number.
    /// </summary>
    const int CURRENT_VERSION = 1001;

    List<Frame> _frames = new List<Frame>();
    /// <summary>
    /// Runs parallel to _frames, index for index; AddFrame keeps the two lists in step.
    /// </summary>
    List<float> _frameTimes = new List<float>();

    /// <summary>
    /// Throws on an empty recording.
    /// </summary>
    public float TotalRaceTime { get { return _frames.Last().RaceTime; } }

    public VehicleRecording()
    {
    }
    
    public VehicleRecording(string filename)
    {
        using (var fileStream = File.Open(filename, FileMode.Open))
        {
            LoadDataFromBinaryReader(new BinaryReader(fileStream));
        }
    }

    public VehicleRecording(byte[] bytes)
    {
        using (var memoryStream = new MemoryStream(bytes))
        {
            LoadDataFromBinaryReader(new BinaryReader(memoryStream));
        }
    }

    public void Save(string filename)
    {
        using (var fileStream = File.Open(filename, FileMode.Create))
        {
            BinaryWriter writer = new BinaryWriter(fileStream);
            // The layout is an Int32 version, a length-prefixed name, then nine 4-byte floats per
            // frame (36 bytes each). No count is stored, so the reader stops at the end of the
            // stream.
            writer.Write(CURRENT_VERSION);
            writer.Write(VehicleName);

            foreach (var frame in _frames)
            {
                frame.WriteToBuffer(writer);
            }
        }
    }
    
    void LoadDataFromBinaryReader(BinaryReader reader)
    {
        {
            int versionNumber = reader.ReadInt32();
            if (versionNumber != CURRENT_VERSION)
            {
                throw new InvalidOperationException("version number invalid");
            }
        }
        VehicleName = reader.ReadString();

        while (reader.BaseStream.Position != reader.BaseStream.Length)
        {
            AddFrame(new Frame(reader));
        }
    }
    
    void AddFrame(Frame frame)
    {
        _frames.Add(frame);
        _frameTimes.Add(frame.RaceTime);
    }
    
    public void RecordFrame(Transform trackTransform, Vehicle vehicle)
    {
        // Overwritten on every frame with the vehicle's asset name; Save writes whichever value
        // was set last.
        VehicleName = vehicle.VehicleConfig.AssetName;
        AddFrame(new Frame(trackTransform, vehicle));
    }

    public Frame GetFrame(int index)
    {
        return _frames[index];
    }
    
    public void ApplyToVehicle(Transform trackTransform, Vehicle vehicle, float raceTime)
    {
        var frame = GetFrameForTime(raceTime);
        frame.ApplyToVehicle(trackTransform, vehicle);
    }

    Frame GetFrameForTime(float raceTime)
    {
        if (_frameTimes.Count == 0)
        {
            throw new InvalidOperationException("Empty recording");
        }
        
        // Times outside the recorded span clamp to the first or last frame.
        if (raceTime < _frameTimes[0])
        {
            return _frames[0];
        }
        if (raceTime > _frameTimes[_frameTimes.Count-1])
        {
            return _frames[_frames.Count-1];
        }
        
        // Linear scan for the pair with t[i] <= raceTime <= t[i+1], assuming times never decrease:
        // times 1.0 and 1.2 with raceTime 1.05 give a weight of 0.25.
        for (int i = 0; i < _frameTimes.Count - 1; ++i)
        {
            if (_frameTimes[i + 1] < raceTime)
            {
                continue;
            }

            if (_frameTimes[i] > raceTime)
            {
                break;
            }

            float lerpValue = (raceTime - _frameTimes[i]) / (_frameTimes[i + 1] - _frameTimes[i]);
            var lerpedValue = _frames[i].Lerp(_frames[i+1], lerpValue);
            return lerpedValue;
        }
        
        throw new InvalidOperationException("Couldn't find time " + raceTime + " in recording");
    }

    public int Length { get { return _frames.Count; } }

    internal class Frame
    {
        float _raceTime;
        Vector3 _position;
        Quaternion _rotation;
        float _steering;

        /// <summary>
        /// Reads the fields in the order WriteToBuffer writes them, so the two must change
        /// together.
        /// </summary>
        public Frame(BinaryReader reader)
        {
            _raceTime = reader.ReadSingle();
            
            float x = reader.ReadSingle();
            float y = reader.ReadSingle();
            float z = reader.ReadSingle();
            _position = new Vector3(x, y, z);

            float rx = reader.ReadSingle();
            float ry = reader.ReadSingle();
            float rz = reader.ReadSingle();
            float rw = reader.ReadSingle();
            _rotation = new Quaternion(rx, ry, rz, rw);

            _steering = reader.ReadSingle();
        }

        public Frame(Transform trackTransform, Vehicle vehicle)
        {
            _raceTime = vehicle.RaceState.RaceTime;

            // Stored relative to the track so ApplyToVehicle can rebuild world poses through the
            // same transform, even if the track has moved or turned.
            _position = trackTransform.InverseTransformPoint(vehicle.transform.position);
            // Track-local rotation; ApplyToVehicle multiplies the track rotation back on to undo
            // this.
            _rotation = Quaternion.Inverse(trackTransform.rotation) * vehicle.transform.rotation;

            _steering = vehicle.SteerInput;
        }

        /// <summary>
        /// Used only by Lerp, which then fills every field.
        /// </summary>
        Frame()
        {
        }
        
        public float RaceTime { get { return _raceTime; } }
        
        public void WriteToBuffer(BinaryWriter writer)
        {
            writer.Write(_raceTime);

            writer.Write(_position.x);
            writer.Write(_position.y);
            writer.Write(_position.z);

            writer.Write(_rotation.x);
            writer.Write(_rotation.y);
            writer.Write(_rotation.z);
            writer.Write(_rotation.w);

            writer.Write(_steering);
        }

        public void ApplyToVehicle(Transform trackTransform, Vehicle vehicle)
        {
            //a recording I made at work has one item at the end with wrong data so I've done this:
            if (float.IsNaN(_position.x))
            {
                return;
            }
            vehicle.transform.position = trackTransform.TransformPoint(_position);
            vehicle.transform.rotation = trackTransform.rotation * _rotation;
            // Passes the recorded steering on through SteerFromAI.
            vehicle.SteerFromAI(_steering);
        }

        public Frame Lerp(Frame frame2, float t)
        {
            // GetFrameForTime only passes weights from 0 to 1, because raceTime lies inside the
            // bracketing pair.
            if (t > 1 || t < 0)
            {
                throw new InvalidOperationException("Invalid lerp value");
            }

            Frame ret = new Frame();
            ret._raceTime = Mathf.Lerp(_raceTime, frame2._raceTime, t);
            ret._position = Vector3.Lerp(_position, frame2._position, t);
            // Slerp keeps the blended rotation a unit quaternion.
            ret._rotation = Quaternion.Slerp(_rotation, frame2._rotation, t);
            ret._steering = Mathf.Lerp(_steering, frame2._steering, t);
            return ret;
        }
    }
}
