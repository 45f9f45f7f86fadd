using System;
using System.Collections.Generic;
using SYLELIN.OctEngine.Core.Controllers;
using SYLELIN.OctEngine.Core.Devices;
using SYLELIN.OctEngine.Core.Operations;
using SYLELIN.OctEngine.Wcf.Data;

namespace SYLELIN.OctEngine.Wcf.Services
{
    /// <summary>
    /// This is a list of all the instances that can be accessed via explicit WCF calls.
    /// All the instances must be registered with a lookup friendly instance id in addition to
    /// any automatic instance id assignments for the instances themselves.
    /// Instances can only be created if they are registered in this class or
    /// there is an attempt to create a new dynamic instance.
    /// </summary>
    internal class InstanceIndex
    {
        private static object _syncRoot = new object();
        private static volatile InstanceIndex _singletonInstance;
        private Dictionary<int, object> _instanceIndex;
        private int _lastId;
        
        private InstanceIndex()
        {
            _instanceIndex = new Dictionary<int, object>();
            // Generated ids start above 1000, so the first one is 1001; ids at or below 1000 are
            // left to the fixed ids that callers pass in.
            _lastId = 1000;
        }

        /// <summary>
        /// Register an instance with an explicity instance id. If the instance id already exists in the
        /// index, it is returned when it refers to the same instance, otherwise an exception is thrown.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <returns>The instance id to reference this explicity instance in client API</returns>
        public InstanceData RegisterInstance<T>(T instance, int instanceId)
        {
            InstanceData instanceData = new InstanceData();
            instanceData.InstanceType = LookupInstanceType(instance);

            // Instance id already exists. Look returned id back up in output params.
            if (instanceId > 0 && _instanceIndex.ContainsKey(instanceId))
            {
                // This is a reference comparison on object, so an equal but distinct instance
                // still counts as a conflict.
                if (_instanceIndex[instanceId] != (object)instance)
                {
                    throw new InvalidOperationException();
                }
                instanceData.InstanceId = instanceId;
                return instanceData;
            }
            // Instance hasn't been registered but service side code can work with explicit
            // instances without previously being registered by plugging a -1 into instance id.
            if (instanceId < 0)
            {
                instanceId = CreateInstanceId();
            }
            instanceData.InstanceId = instanceId;
            _instanceIndex.Add(instanceId, instance);

            return instanceData;
        }

        /// <summary>
        /// Does an instance id already exist in the index?
        /// </summary>
        /// <param name="instanceId"></param>
        /// <returns></returns>
        public bool HasInstance(int instanceId)
        {
            return _instanceIndex.ContainsKey(instanceId);
        }

        /// <summary>
        /// Try to cast the instance with the given instance id to the type or throw
        /// an exception if instance id is not in the index or it is but it is the wrong type.
        /// </summary>
        /// <typeparam name="T">The expected type of the instance with matching instanceid, e.g. IOperation</typeparam>
        /// <param name="instanceId"></param>
        /// <returns>The instance with the instanceId as the given type</returns>
        public T GetInstance<T>(int instanceId)
        {
            if (_instanceIndex.ContainsKey(instanceId))
            {
                object instance = _instanceIndex[instanceId];
                if (instance is T)
                {
                    return (T)instance;
                }
                else
                {
                    throw new InvalidCastException("Object with instance id " + instanceId.ToString() + " is " + instance.ToString()
                        + " but a type of " + typeof(T).ToString() + " is expected.");
                }
            }
            else
            {
                throw new System.MissingMemberException("Unable to get object with instance id " + instanceId.ToString());
            }
        }

        /// <summary>
        /// Given an instance, return the id from the instance index or -1 if an instance
        /// is not found in the instance index.
        /// </summary>
        /// <param name="instance"></param>
        /// <returns>The instance Id or -1</returns>
        public int GetInstanceId(object instance)
        {
            // This is a linear scan by reference, and it returns the first key found if one object
            // was registered under several ids.
            foreach (int instanceId in _instanceIndex.Keys)
            {
                if (_instanceIndex[instanceId] == instance)
                {
                    return instanceId;
                }
            }
            return - 1;
        }

        /// <summary>
        /// Skips ids already taken by explicit registrations. For example, if 1001 is taken and
        /// _lastId is 1000, the result is 1002. The increment itself is not checked, so it stops
        /// only at int.MaxValue while probing.
        /// </summary>
        public int CreateInstanceId()
        {
            _lastId += 1;
            while (_instanceIndex.ContainsKey(_lastId))
            {
                // Overflow guard
                if (_lastId == int.MaxValue)
                {
                    throw new OverflowException();
                }
                _lastId += 1;
            }
            return _lastId;
        }

        /// <summary>
        /// Given an instance, determine the InstanceType supported in the API and return
        /// the corresponding data contract enum value.
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        public static InstanceType LookupInstanceType<T>(T instance)
        {
            // The order of the checks matters. An object that implements several of these
            // interfaces is reported as the first match, and anything that matches none is
            // reported as Undefined rather than being rejected.
            if (instance is IOperation)
            {
                return InstanceType.Operation;
            }
            else if (instance is IMotor)
            {
                return InstanceType.Motor;
            }
            else if (instance is IChinrest)
            {
                return InstanceType.Chinrest;
            }
            else if (instance is IFixationDevice)
            {
                return InstanceType.FixationDevice;
            }
            else if (instance is IZTrackingController)
            {
                return InstanceType.ZTrackingController;
            }
            else if (instance is IFundusCamera)
            {
                return InstanceType.FundusCamera;
            }
            else if(instance is ISld)
            {
                return InstanceType.Sld;
            }
            else if (instance is ICameraController)
            {
                return InstanceType.CameraController;
            }
            else
            {
                return InstanceType.Undefined;
            }
        }

        /// <summary>
        /// This uses double-checked locking on a volatile field, so only one index is ever created.
        /// The dictionary itself is not locked, though.
        /// </summary>
        public static InstanceIndex Instance
        {
            get
            {
                if (_singletonInstance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_singletonInstance == null)
                        {
                            _singletonInstance = new InstanceIndex();
                        }
                    }
                }
                return _singletonInstance;
            }
        }
    }
}
