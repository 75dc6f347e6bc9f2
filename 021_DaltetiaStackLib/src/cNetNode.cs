/*
 * Tracks the state of one device on the network: identity and addressing, connection and
 * keep-alive countdowns, message sequence numbers, alarm names and levels, and the name and
 * routing tables for eight inputs and eight outputs. An external caller drives the countdowns by
 * calling the Advance methods once per tick and re-arms them through RefreshConnection,
 * RefreshKeepAlive and TimingConnection. Changes to connection state, input names and output
 * routing are reported through events. Outgoing control messages are not sent directly; they are
 * built here and handed to whoever subscribes to SendMsgEvent. SyncObject is exposed for callers
 * to lock on, but nothing in this class takes that lock itself.
 */
using System;
using Daltetia.GarsanixLib;
using System.Collections.Generic;
using Daltetia.PodConst;
using System.Net;
using System.Net.NetworkInformation;
using System.Drawing;

namespace Daltetia.StackLib
{
    public sealed class cNetNode
    {
        // Constants
        private const int DEVICE_CONNECTION_REFRESH_RATE = 2000; //ms

        private const int DEVICE_PROPERTY_REQUEST_RATE   = 3000; //ms
        private const int MAX_NUM_GROUPS = 16;

        // Member variables
        private readonly int _id;
        /// <summary>
        /// Shared across all instances; the constructor increments it before use, so ids start at 1
        /// and follow construction order.
        /// </summary>
        private static int _counter = default(int);

        /// <summary>
        /// Starts true, so the first ChangeConnectedState(false, ...) counts as a real change and
        /// raises ConnectedChanged.
        /// </summary>
        private bool bConnected = true;
        /// <summary>
        /// These three flags are set only by the DeviceName, HopRole and ModelName setters and are
        /// never cleared here, so GotDeviceSubSetProperties stays true once all three setters have
        /// run.
        /// </summary>
        private bool bGotDeviceName = default(bool);
        private bool bGotHopRole = default(bool);
        private bool bGotModelName = default(bool);
        private bool bNeedsTreeUpdate = true;

        private string deviceName = "";

        private sDeviceInfo deviceInfo = default(sDeviceInfo);

        private float? firmwareVersion;
        private string strModelName = "";
        /// <summary>
        /// Countdown in ticks, set to ConnectionTime / 40. Zero means it is not armed.
        /// </summary>
        private uint uConnTimer = default(uint);
        private ushort uHopRole = default(ushort);
        /// <summary>
        /// Countdown in ticks, set to KeepAliveTime / 170. Zero means it is not armed.
        /// </summary>
        private uint uKeepAliveTimer = 0u;
        private uint uLinkAddress = default(uint);
        /// <summary>
        /// Upper bound for all three sequence counters, which cycle through 0..uMaxSeq. With the
        /// default of 1, they alternate between 0 and 1.
        /// </summary>
        private uint uMaxSeq = 1;
        private uint uModel = default(uint);
        /// <summary>
        /// Starts at zero, so the first AdvancePropertiesTime call fires at once and re-arms the
        /// timer.
        /// </summary>
        private uint uPropertiesTimer = default(uint);
        private uint uRxSeq = default(uint);
        /// <summary>
        /// The transmit sequence starts at 1, while the receive sequence starts at 0.
        /// </summary>
        private uint uTxSeq = 1;

        public PhysicalAddress MACAddress;
        public DeviceUiData deviceUiData;
        public bool SendUiDataRequest;
        private bool _alarmsSupported;
        private readonly Dictionary<ushort, AlarmInfo> _alarms;
        private bool _alarmsSupportedOverridable = true;

        /// <summary>
        /// All three tables have eight slots, indexed by input or output number. Setters ignore any
        /// index outside 0..7.
        /// </summary>
        private readonly string[] _nginInputNames;
        private readonly int[] _nginOutputSources;
        private readonly bool[] _nginOutputBridgeModes;

        public object SyncObject { get; }

        private cNetNode() { }

        public cNetNode(uint deviceHandle, uint linkAddress)
        {
            SyncObject = new object();

            this.HostName = string.Empty;
            this.ConfigName = string.Empty;

            LoggingProvider.Log($"cNetNode ctor: deviceHandle={deviceHandle}, linkAddress={linkAddress}");
            _nginInputNames = new string[8];

            _nginOutputSources = new int[8];
            _nginOutputBridgeModes = new bool[8];
            WorstAlarmState = 0;
            OfflineDevice = false;
            NetworkNumber = 0;
            IsEthernetNode = false;
            AlarmsSupported = false;
            AlarmLevelDisableSupported = false;
            AlarmsLevelDisable = false;
            this.HandleByLinkTimer = 0;

            // Pre-increments the shared counter, so the first node gets id 1, the second gets 2,
            // and so on.
            this._id = _counter = _counter + 1;
            this.DeviceHandle = deviceHandle;
            // Assigning through the property also fills IPAddressAsString.
            this.LinkAddress = linkAddress;
            this.deviceUiData = new DeviceUiData();
            this._alarms = new Dictionary<ushort, AlarmInfo>();

        }
        // Event delegate declarations
        public delegate void ConnectedChangedEventHandler(object sender, ConnectedChangedEventArgs args);

        public delegate void SendMsgEventHandler(object sender, sMsg msg);

        public event SendMsgEventHandler SendMsgEvent;

        // Event declarations
        public event ConnectedChangedEventHandler ConnectedChanged;

        public bool AlarmLevelDisableSupported { get; set; }

        public bool AlarmsLevelDisable { get; set; }

        public bool AlarmsSupported
        {
            get { return _alarmsSupported; }
            // Setting true is silently ignored while AlarmsSupportedOverridable is false. Setting
            // false always takes effect.
            set
            {
                if (value && !AlarmsSupportedOverridable)
                    return;
                _alarmsSupported = value;
            }
        }

        public bool AlarmsSupportedOverridable { get => _alarmsSupportedOverridable; set => _alarmsSupportedOverridable = value; }

        public bool CheckRxSeq { get; set; }

        public string ConfigName { get; set; }

        public bool Connected => bConnected;

        public uint ConnectionTime { get; set; }

        public uint DeviceHandle { get; set; }

        public sDeviceInfo DeviceInfo
        {
            get => deviceInfo;
            set
            {
                this.deviceInfo = value;
            }
        }

        public string DeviceName
        {
            get => deviceName;
            set
            {
                this.deviceName = value;
                bGotDeviceName = true;
            }
        }

        /// <summary>
        /// Appends the role in brackets only when it is non-zero. For example, HopRole 0x0103 gives
        /// Role 3 and therefore "Name[3]".
        /// </summary>
        public string DeviceNameFull
        {
            get
            {
                string fullName = this.deviceName;
                if (this.Role != 0)
                {
                    fullName = fullName + "[" + this.Role.ToString() + "]";
                }
                return fullName;
            }
        }

        public string DevicePosition => "1";

        public float? FirmwareVersion
        {
            get => firmwareVersion;

            set
            {
                firmwareVersion = value;
            }
        }

        public bool GotDeviceSubSetProperties => bGotDeviceName & bGotHopRole & bGotModelName;

        public bool GotModuleNames { get; set; }

        public int HandleByLinkTimer { get; set; }

        public int HardwareVersion { get; set; }

        public ushort HopRole
        {
            get => uHopRole;
            set
            {
                uHopRole = value;
                bGotHopRole = true;
            }
        }

        public string HostName { get; set; }

        public int Id => _id;

        public bool IsEthernetNode { get; set; }

        public bool IsNgin => DeviceInfo.IsNgin;

        public uint KeepAliveTime { get; set; }

        public short InterfaceVersion { get; set; }

        public uint LinkAddress
        {
            get
            {
                return uLinkAddress;

            }
            set
            {
                uLinkAddress = value;
                this.IPAddressAsString = IPAddress.Parse(uLinkAddress.ToString()).ToString();
            }
        }

        public uint MaxSeq
        {
            get => uMaxSeq;
            set => uMaxSeq = value;
        }

        public uint Model { get => uModel; set => uModel = value; }

        /// <summary>
        /// Placeholder indexes do not follow argument order. For example, {1} is ConfigName and {5}
        /// is ModelName.
        /// </summary>
        public string Description => string.Format("CN:'{1}', MN:'{5}', DN:'{0}', MO:'{6}', FV:'{2}', HA:'{3}', LA:'{4}', HV:'{7}",
                DeviceName ?? string.Empty,
                ConfigName ?? string.Empty,
                this.FirmwareVersion.HasValue ? this.FirmwareVersion.Value.ToString("F3") : "unknown",
                this.DeviceHandleAsString, this.LinkAddress,
                ModelName ?? string.Empty, Model, this.HardwareVersion);

        /// <summary>
        /// Keeps only the upper 16 bits of the handle, as four hex digits followed by "H". For
        /// example, 0x00120003 becomes "0012H".
        /// </summary>
        public string DeviceHandleAsString => ((DeviceHandle >> MAX_NUM_GROUPS).ToString("X4") + "H");

        public string ModelName
        {
            get => strModelName;
            set
            {
                strModelName = value;
                bGotModelName = true;
            }
        }

        public string IPAddressAsString { get; private set; }

        public bool NeedsTreeUpdate
        {
            get => bNeedsTreeUpdate;

            set => bNeedsTreeUpdate = value;
        }

        public int NetworkNumber { get; set; }

        public uint GarsanixType => deviceInfo.ProtocolType;

        public bool OfflineDevice { get; set; }

        public bool PropertiesRefreshRequest { get; set; }

        public Point RequiredPanelLocation => new Point(this.deviceUiData.XPos, this.deviceUiData.YPos);

        /// <summary>
        /// The role is the low byte of HopRole; the high byte is dropped.
        /// </summary>
        public ushort Role => (ushort)(this.uHopRole & 0xFF);

        public uint RxSeq { get => uRxSeq; set => uRxSeq = value; }

        public bool TimingConnection
        {
            // Setting true arms the countdown from ConnectionTime. For example, ConnectionTime
            // 2000 gives 50 ticks. Setting false disarms it.
            get => uConnTimer != 0;
            set
            {
                if (value)
                {
                    uConnTimer = ConnectionTime / 40U;
                }
                else
                {
                    uConnTimer = 0U;
                }
            }
        }

        public uint TxSeq

        { get => uTxSeq; set => uTxSeq = value; }

        public byte[] UiData
        {
            get => deviceUiData.UiData;

            set => deviceUiData.UiData = value;
        }
        public int UiDataVersion => deviceUiData.FileVersion;

        public short WorstAlarmState { get; set; }

        public bool GotFirmwareVersion => this.FirmwareVersion != null;

        public class InputNameChangedEventArgs
        {
            public InputNameChangedEventArgs(int inputIndex, string inputName)
            {
                InputIndex = inputIndex;
                InputName = inputName;
            }

            public int InputIndex { get; set; }

            public string InputName { get; set; }
        }
        public event InputNameChangedDelegate InputNameChangedEvent;
        public delegate void InputNameChangedDelegate(object sender, InputNameChangedEventArgs e);
        public event InputRoutingChangedDelegate InputRoutingChangedEvent;
        /// <summary>
        /// Raises InputNameChangedEvent only when the stored name actually changes. An out-of-range
        /// index does nothing.
        /// </summary>
        public void SetNginInputName(int inputIndex, string inputName)
        {
            if (inputIndex >= 0 && inputIndex < this._nginInputNames.Length)
            {
                if (_nginInputNames[inputIndex] != inputName)
                {
                    this._nginInputNames[inputIndex] = inputName;

                    this.InputNameChangedEvent?.Invoke(this, new InputNameChangedEventArgs(inputIndex, inputName));
                }
            }
        }

        /// <summary>
        /// Set a new output source for the passed output index
        /// </summary>
        /// <param name="outputIndex">The output index, where the sourceIndex is plugged on.</param>
        /// <param name="outputSourceIndex">The input index, which will be assigned to the output.</param>
        public void SetNginOutputSource(int outputIndex, int outputSourceIndex)
        {
            // Both the old and the new source are re-evaluated, because the old input may have
            // lost its last routing while the new one gained one. A source of 0 or below produces
            // no event (see OutputInfoChanged).
            if (outputIndex >= 0 && outputIndex < this._nginOutputSources.Length)
            {
                if (this._nginOutputSources[outputIndex] != outputSourceIndex)
                {
                    // 1: old plugin
                    var oldOutputSource = this._nginOutputSources[outputIndex];
                    // 2: new plugin
                    var newOutputSource = outputSourceIndex;
                    // 3: assign new
                    this._nginOutputSources[outputIndex] = outputSourceIndex;
                    // 4: tell old input
                    this.OutputInfoChanged(oldOutputSource);
                    // 5: tell new input
                    this.OutputInfoChanged(newOutputSource);
                }
            }
        }

        public void SetNginOutputBridgeMode(int outputIndex, bool outputBridgeMode)
        {
            if (outputIndex >= 0 && outputIndex < this._nginOutputBridgeModes.Length)
            {
                if (this._nginOutputBridgeModes[outputIndex] != outputBridgeMode)
                {
                    this._nginOutputBridgeModes[outputIndex] = outputBridgeMode;
                    int inputIndex = this._nginOutputSources[outputIndex];

                    this.OutputInfoChanged(inputIndex);

                    // For an even output, its bridge flag decides whether the following odd output
                    // counts in OutputInfoChanged, so the source of outputIndex + 1 must be
                    // re-evaluated too. The largest even index is 6, which keeps outputIndex + 1
                    // within the eight slots.
                    if (this.IsEven(outputIndex))
                    {
                        var masterIndex = outputIndex + 1;
                        var masterInputIndex = this._nginOutputSources[masterIndex];

                        this.OutputInfoChanged(masterInputIndex);
                    }
                }
            }
        }

        public bool IsEven(int value) => value % 2 == 0;

        /// <summary>
        /// Counts how many outputs currently take inputIndex as their source and raises
        /// InputRoutingChangedEvent with whether that count is above zero. The event fires even
        /// when that answer has not changed. An index of zero or below is ignored.
        /// </summary>
        private void OutputInfoChanged(int inputIndex)
        {
            if (inputIndex > 0)
            {
                int routingsToInput = 0;
                bool hasMaster = false;
                for (int outputIndex = 0; outputIndex < this._nginOutputSources.Length; outputIndex++)
                {
                    // An even output's bridge flag is carried into the next iteration. When it is
                    // set, the odd output right after it is skipped. For example, with sources
                    // [3,3,...] and bridge[0] true, only output 0 counts for input 3.
                    if (IsEven(outputIndex))
                    {
                        var isMaster = this._nginOutputBridgeModes[outputIndex];
                        hasMaster = isMaster;
                    }
                    else
                    {
                        if (hasMaster)
                            continue;
                    }

                    var input = _nginOutputSources[outputIndex];
                    if (input == inputIndex)
                    {
                        routingsToInput++;
                    }
                }

                // whoever listens gets the information if some output is plugged

                this.InputRoutingChangedEvent?.Invoke(this,
                    new InputRoutingChangedEventArgs(inputIndex, routingsToInput > 0));

            }
        }

        public class InputRoutingChangedEventArgs
        {
            public InputRoutingChangedEventArgs(int inputIndex, bool hasOutputsRouted)
            {
                InputIndex = inputIndex;
                HasOutputsRouted = hasOutputsRouted;
            }

            public int InputIndex { get; set; }

            /// <summary>
            /// Always assigned from a bool in the constructor, so it is never null when created
            /// here.
            /// </summary>
            public bool? HasOutputsRouted { get; set; }
        }

        public delegate void InputRoutingChangedDelegate(object sender, InputRoutingChangedEventArgs e);

        public string GetInputName(int inputIndex)
        {
            // Returns an empty string for out-of-range indexes. In range, it returns whatever was
            // last set, which is null for a slot never set.
            if (inputIndex >= 0 && inputIndex < this._nginInputNames.Length)
            {
                return this._nginInputNames[inputIndex];
            }
            return string.Empty;
        }


        /// <summary>
        /// Returns true only on the tick where the countdown reaches zero. After that, the timer
        /// stays at zero and each call returns false until it is re-armed.
        /// </summary>
        public bool AdvanceConnectionTime()
        {
            if (uConnTimer == 0U)
            {
                return false;
            }
            uint remaining = uConnTimer - 1U;
            uConnTimer = remaining;
            return remaining == 0U;
        }

        public void ChangeConnectedState(bool newState, string reason)
        {
            bool wasConnected = bConnected;
            // A call with the current state does nothing: no log, no event, and the firmware
            // version is kept.
            if (bConnected != newState)
            {
                // Clearing this makes GotFirmwareVersion false until a new version is stored.
                this.FirmwareVersion = null; // cause re-request of firmware version
                this.bConnected = newState;

                LoggingProvider.Log($"{nameof(cNetNode)}: device '{this.IPAddressAsString}' @ HA:{this.DeviceHandleAsString} was {(wasConnected ? "online" : "offline")}, is now {(this.bConnected ? "online" : "offline")}.");

                ConnectedChanged?.Invoke(this, new ConnectedChangedEventArgs(this.bConnected, reason));
            }
        }

        /// <summary>
        /// Returns true once, on the tick the countdown reaches zero. If dontTimeOut is set at that
        /// moment, the timer is put back to 1 instead, so the next call reaches zero again and the
        /// timeout is only postponed. A disarmed timer (zero) never times out.
        /// </summary>
        public bool AdvanceKeepAliveTime(bool dontTimeOut)
        {
            if (this.uKeepAliveTimer == 0u)
            {
                return false;
            }

            if (--uKeepAliveTimer != 0) return false;
            if (dontTimeOut)
            {
                uKeepAliveTimer = 1u;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true when the countdown is already at zero and re-arms it to 3000 / 170 = 17.
        /// The next 17 calls count down and return false, so it fires on every 18th call.
        /// </summary>
        public bool AdvancePropertiesTime()
        {
            if (uPropertiesTimer == 0U)
            {
                StartPropertyRequesetTimer();
                return true;
            }
            uPropertiesTimer--;
            return false;
        }

        /// <summary>
        /// Returns 0 for a match, 1 when got is ahead of expected, and -1 otherwise. It also counts
        /// a wrap as ahead. For example, with uMaxSeq 255 and expected 255, got 3 returns 1. With
        /// expected 5, got 3 returns -1.
        /// </summary>
        public int CompareSequence(uint expected, uint got)
        {
            if (got == expected)
            {
                return 0;
            }
            // The wrap test only applies when expected sits at uMaxSeq and got is in the lower
            // half of the range.
            if ((got > expected && got != 0U) || (expected == uMaxSeq && got < (uMaxSeq / 2u)))
            {
                return 1;
            }
            return -1;
        }

        public AlarmLevel GetAlarmLevel(ushort number)
        {
            // An unknown alarm number yields the level whose numeric value is 0.
            return (AlarmLevel)(this._alarms.TryGetValue(number, out var d) ? d.Level : 0);
        }

        public string GetAlarmName(ushort number)
        {
            return this._alarms.TryGetValue(number, out var d) ? d.Description : "";
        }

        /// <summary>
        /// Expands the low eight bits of the group's membership mask into one bool per module. For
        /// example, mask 0x05 marks modules 0 and 2.
        /// </summary>
        public bool[] GetGroupModuleMemberships(int groupIndex)
        {
            uint memberships = this.deviceUiData.GetGroupModuleMemberships(groupIndex);
            bool[] modules = new bool[8];
            for (int i = 0; i < modules.Length; i++)
            {
                int bit = 1 << i;
                modules[i] = ((long)(ulong)memberships & bit) == bit;
            }
            return modules;
        }

        public uint GetGroupParamCategories(int groupIndex)
        {
            return this.deviceUiData.GetGroupParamCategories(groupIndex);
        }

        public bool GetGroupPrimary(int groupIndex)
        {
            return this.deviceUiData.GetGroupPrimary(groupIndex);
        }

        public Point GetModulePanelLocation(uint? panelIndex)
        {
            return deviceUiData.GetModulePanelLocation(panelIndex);
        }

        public bool HasAlarmName(ushort alarmnumber)
        {
            return this._alarms.TryGetValue(alarmnumber, out var d) && !string.IsNullOrEmpty(d.Description);
        }

        /// <summary>
        /// Wraps to 0 after uMaxSeq. For example, with uMaxSeq 255, 255 becomes 0. NextSequence and
        /// NextTxSequence follow the same rule.
        /// </summary>
        public void NextRxSequence()
        {
            uRxSeq++;
            if (uRxSeq > uMaxSeq)
            {
                uRxSeq = 0U;
            }
        }

        public uint NextSequence(uint seq)
        {
            seq++;
            if (seq > uMaxSeq)
            {
                seq = 0U;
            }
            return seq;
        }

        public void NextTxSequence()
        {
            uTxSeq++;
            if (uTxSeq > uMaxSeq)
            {
                uTxSeq = 0U;
            }
        }

        /// <summary>
        /// Builds a set message with value 1 or 0 for Mindex 2, addressed to DeviceHandle + 2.
        /// Nothing is sent if no one subscribes to SendMsgEvent.
        /// </summary>
        public void PeriodicsOnOff(bool on)
        {
            sMsg msg = new sMsg(0)
            {
                Source = 0xFF000001,
                Destination = 2u + this.DeviceHandle,
                Mindex = 2,
                DataType = DataTypes.dtNtUnsignedWord,
                MethodCode = eMethodCodes.mcSet,
                Voice = 0,
                Layer = 0,
                Parameter = (short)(on ? 1 : 0),
            };
            this.SendMsgEvent?.Invoke(this, msg);
        }

        public void RefreshConnection()
        {
            uConnTimer = ConnectionTime / 40U;
        }

        /// <summary>
        /// Integer division, so a KeepAliveTime below 170 leaves the timer disarmed at zero. The
        /// same applies to ConnectionTime below 40 in RefreshConnection.
        /// </summary>
        public void RefreshKeepAlive()
        {
            uKeepAliveTimer = KeepAliveTime / 170U;
        }

        public void SetAlarmLevel(ushort number, AlarmLevel level)
        {
            // A new entry gets an empty description until SetAlarmName supplies one.
            if (!this._alarms.ContainsKey(number))
            {
                this._alarms.Add(number, new AlarmInfo(number, level, ""));
            }
            else
            {
                this._alarms[number].Level = level;
            }
        }

        public void SetAlarmName(ushort alarmNumber, string alarmName)
        {
            // The name is trimmed before storing; a null name throws here. A new entry created by
            // this method starts at AlarmLevel.None.
            alarmName = alarmName.Trim();
            if (this._alarms.ContainsKey(alarmNumber))
            {
                this._alarms[alarmNumber].Description = alarmName;
                return;
            }
            this._alarms.Add(alarmNumber, new AlarmInfo(alarmNumber, AlarmLevel.None, alarmName));
        }

        public void StartPropertyRequesetTimer()
        {
            uPropertiesTimer = DEVICE_PROPERTY_REQUEST_RATE / 170U;
        }

        public override string ToString()
        {
            // Returns only the instance id, not the device name or address.
            return this._id.ToString();
        }
        /// <summary>
        /// Packs the layer into the low byte and the module into the next byte of the 16-bit
        /// parameter. For example, layer 2 and module 3 give 0x0302. The destination is
        /// DeviceHandle with bit 0 set.
        /// </summary>
        public void SendLayerFlushToDevice(int layer, int module)
        {
            sMsg msg = new sMsg(0)
            {
                Source = 0xff000001,
                Destination = DeviceHandle | 1/*MSGS_DEFAULT_DESTINATION*/,
                Mindex = 24,
                DataType = DataTypes.dtNtUnsignedByte,
                MethodCode = eMethodCodes.mcSet,
                Voice = 0,
                Layer = 0,
                Parameter = (short)(layer | (module << 8))
            };
            SendMsgEvent?.Invoke(this, msg);
        }

        public short LindexType { get; internal set; }

        /// <summary>
        /// LindexType holds a single value, so at most one of these three properties is true at a
        /// time.
        /// </summary>
        public bool IsDanteInstalled => LindexType == 1;
        public bool IsAes67Installed => LindexType == 2;
        public bool IsDanteExInstalled => LindexType == 3;
    }
}
