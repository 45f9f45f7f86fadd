/*
 * Client-side FirmwareParameters over a ClientSession, where the Fixation getter is the one member
 * that returns an object. That object is a FixationClient built once in the constructor on the
 * same session. Every other accessor, and Load, passes this object and the name of the running
 * method to Helpers.NotImplemented and then throws NotImplementedException. Callers therefore get
 * an exception from all of those members, whatever Helpers.NotImplemented does.
 */
using System;
using System.Diagnostics;

using SYLELIN.SDOCT.FirmwareBridge; 
using SYLELIN.SDOCT.FirmwareBridge.FirmwareClasses;

namespace SYLELIN.OctEngine.ConnectionManager
{
    class FirmwareParametersClient : FirmwareParameters
    {
        /// <summary>
        /// Used only by the constructor to build the FixationClient; no other member reads it.
        /// </summary>
        ClientSession _clientSession;
        FixationClient _fixationClient;  
      
        public FirmwareParametersClient(ClientSession clientSession)
        {
            _clientSession = clientSession;
            // Created once, so every read of Fixation returns this same instance.
            _fixationClient = new FixationClient(_clientSession);
        }

        public override MotorParameters ChinXMotor
        {
            get
            {
                // StackFrame with no arguments describes the current method. A property getter
                // runs as a method named get_ plus the property name, so this passes
                // get_ChinXMotor.
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
            set
            {
                // The setter runs as set_ChinXMotor, so the name passed tells the two accessors
                // apart.
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public override MotorParameters ChinYMotor
        {
            get
            {
                // Same pattern as ChinXMotor, with get_ChinYMotor as the name passed.
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
            set
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public override MotorParameters ChinZMotor
        {
            get
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
            set
            {
                // Assigning ChinZMotor throws, so no motor value is ever stored by this class.
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }
       
        public override CRMotor CRMotor
        {
            get
            {
                // The property name matches its type here, and the name passed is get_CRMotor.
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
            set
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public override Fixation Fixation
        {
            get
            {
                // The only accessor that returns a value; it hands out the FixationClient made in
                // the constructor.
                return _fixationClient;
            } 
            set
            {
                // Writing Fixation throws, so the FixationClient from the constructor cannot be
                // replaced.
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public override IrisIlluminationLed IrisIlluminationLed
        {
            get
            {
                // Both IrisIlluminationLed accessors throw, reading as well as writing.
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
            set
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public override SldParameters LsloSld
        {
            get
            {
                // The name passed is get_LsloSld, and for the setter set_LsloSld.
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
            set
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public override OcularLensMotor OcularLensMotor
        {
            get
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
            set
            {
                // Assigning OcularLensMotor throws before any value reaches a field.
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public override PMotor PMotor
        {
            get
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
            set
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public override RefArmMotor RefArmMotor
        {
            get
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                // RefArmMotor follows the same pattern as the motors above.
                throw new NotImplementedException();
            }
            set
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }

        public override void Load(string fileName)
        {
            // Load is an ordinary method, so the name passed is just Load, and fileName is never
            // read.
            Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
            throw new NotImplementedException();
        }

        public override SdoctTcpIpAddress SdoctTcpIpAddress
        {
            get
            {
                // Reading the address throws like every other accessor except the Fixation getter.
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
            set
            {
                Helpers.NotImplemented(this, new System.Diagnostics.StackFrame().GetMethod().Name);
                throw new NotImplementedException();
            }
        }
    }
}
