// Stand-in for the maker's library (not in the repository): the security side of the simulated
// device: flash options, user keys, ID authentication, the TrustZone lifecycle and swas-recover.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using Elmerex.FlashProgrammer.Common;
using Elmerex.FlashProgrammer.ComponentModel;
using Elmerex.FlashProgrammer.Type;

namespace Elmerex.FlashProgrammer.Api
{
    public partial class Flash
    {
        // Command bytes of the security commands, as the trace shows them.
        private const byte CmdAuthenticate = 0x30, CmdWriteOption = 0x40, CmdReadOption = 0x41, CmdSwasRecover = 0x42,
            CmdReadUserKey = 0x51, CmdReadState = 0x71, CmdWriteState = 0x72, CmdCheckState = 0x73, CmdKeyStatus = 0x74;

        // The lifecycle in order: a move to any later state is allowed.
        private static readonly DlmStateType[] Lifecycle = { DlmStateType.Ssd, DlmStateType.Nsecsd, DlmStateType.Dpl, DlmStateType.LckDbg, DlmStateType.LckBoot };

        // Set by WriteState(Dlm); it opens an SSD device for memory commands for this connection only.
        private bool _dlmStepDone;

        public DlmStateType ReadState()
        {
            RequireTrustZone();
            SendCommand(CmdReadState, 0, 4, null, ((uint)State.Lifecycle).UIntToByte());
            return State.Lifecycle;
        }

        public void WriteState(DlmStateType state, bool useUniqueId = false)
        {
            RequireTrustZone();
            // The unique ID only changes how the key exchange is made, not the outcome.
            Run(EventProcessType.StateTransition, new[] { state }, s =>
            {
                SendCommand(CmdWriteState, (uint)s, useUniqueId ? 1 : 0, ((uint)s).UIntToByte());
                MoveState(s);
            });
        }

        public void WriteDeviceOption(HexBuffer data, OptionDataType type, WriteDeviceOptionFlags flags)
        {
            RequireTrustZone();
            if (type != OptionDataType.SecurityPolicy)
            {
                throw new RfpException(ResultCodes.NotSupported, Messages.NotSupportFunction(type.DisplayName()));
            }
            // A buffer that asks for no state change has nothing to check.
            if (!data.GetOption(type, out byte[] raw))
            {
                return;
            }
            var check = flags.HasFlag(WriteDeviceOptionFlags.Precondition);
            Run(EventProcessType.StateTransition, new[] { (DlmStateType)ToWord(raw) }, s =>
            {
                SendCommand(check ? CmdCheckState : CmdWriteState, (uint)s, raw.Length, raw);
                CheckMove(s);
                if (!check)
                {
                    MoveState(s);
                }
            });
        }

        public bool HasStateKeyInDevice(OptionDataType keyType)
        {
            RequireTrustZone();
            if (!IsKey(keyType))
            {
                throw new RfpException(ResultCodes.InvalidParameter, $"{keyType.DisplayName()} is not a key");
            }
            var injected = State.InjectedKeys.ContainsKey(keyType);
            SendCommand(CmdKeyStatus, (uint)keyType, 1, null, new[] { (byte)(injected ? 1 : 0) });
            return injected;
        }

        public void SwasRecover()
        {
            RequireConnected();
            if (!Device.HasSwasRecover)
            {
                throw new RfpException(ResultCodes.NotSupported, Messages.NotSupportFunction("swas-recover"));
            }
            SendCommand(CmdSwasRecover, 0, 0, null);
            Run(EventProcessType.Erasing, new[] { OptionDataType.ExOption, OptionDataType.ExtraOptionFlags }, t =>
            {
                RaiseAreaChanged(new FlashAreaChangedEventArgs(t));
                State.Options.Remove(t);
            });
        }

        public void Write(HexBuffer data, AreaType area, FlashFlags flags)
        {
            RequireConnected();
            if (area == AreaType.UserKey)
            {
                var keys = UserKeysToAccess(data);
                Run(EventProcessType.Programming, keys, k =>
                {
                    RaiseAreaChanged(new FlashAreaChangedEventArgs(k.Area, k.Range));
                    ProgramMemory(k.Range.Start, k.Bytes);
                });
            }
            else
            {
                // The state goes last, so the other options are written while the device still
                // takes them in its present state.
                var types = OptionsToAccess(data, area, FlashFlags.None)
                    .OrderBy(t => t == OptionDataType.SecurityPolicy).ThenBy(t => t).ToList();
                if (types.Contains(OptionDataType.SecurityPolicy))
                {
                    CheckMove((DlmStateType)ToWord(data.Options[OptionDataType.SecurityPolicy]));
                }
                Run(EventProcessType.Programming, types, t => WriteOption(t, data.Options[t].ToArray()));
            }
            if (flags.HasFlag(FlashFlags.VerifyAfterWrite))
            {
                Verify(data, area, flags);
            }
        }

        public void Verify(HexBuffer data, AreaType area, FlashFlags flags = FlashFlags.None)
        {
            RequireConnected();
            if (area == AreaType.UserKey)
            {
                Run(EventProcessType.Verifying, UserKeysToAccess(data), k =>
                {
                    RaiseAreaChanged(new FlashAreaChangedEventArgs(k.Area, k.Range));
                    var stored = State.Read(k.Range.Start, k.Bytes.Length);
                    SendCommand(CmdReadUserKey, k.Range.Start, k.Bytes.Length, null, stored);
                    CompareBytes(k.Range.Start, stored, k.Bytes);
                });
                return;
            }
            Run(EventProcessType.Verifying, OptionsToAccess(data, area, flags).OrderBy(t => t).ToList(), t =>
            {
                var stored = StoredOption(t);
                SendCommand(CmdReadOption, (uint)t, stored.Length, null, stored);
                if (!stored.SequenceEqual(data.Options[t]))
                {
                    throw new RfpException(ResultCodes.VerifyError, $"Verify error: {t.DisplayName()}");
                }
            });
        }

        public void Read(HexBuffer data, AreaType area)
        {
            RequireConnected();
            RequireFlashOption(area);
            Run(EventProcessType.Reading, Device.SupportedFlashOptions.ToList(), t =>
            {
                var value = StoredOption(t);
                SendCommand(CmdReadOption, (uint)t, value.Length, null, value);
                data.SetOption(t, value);
            });
        }

        /// <summary>
        /// Called by Connect once the state is loaded: the ID guard and the password checks.
        /// </summary>
        internal void AuthenticateOnConnect()
        {
            _dlmStepDone = false;
            ConnectInfo.TryGetValue(SecurityType.Id, out var givenId);
            if (State.Options.TryGetValue(OptionDataType.ID, out var storedId) && !IsBlank(storedId))
            {
                // Without -auth id the user is asked; no answer cancels the connection.
                var id = givenId ?? RaiseQueryID(SecurityType.Id, storedId.Length)
                    ?? throw new RfpException(ResultCodes.CancelApi, "User Cancelled");
                SendCommand(CmdAuthenticate, (uint)SecurityType.Id, id.Length, id);
                if (!id.SequenceEqual(storedId))
                {
                    RaiseWarning(ApiWarningCode.AuthenticationFailure);
                    throw new RfpException(ResultCodes.AuthenticationError, "ID authentication failed");
                }
            }
            else if (givenId != null)
            {
                RaiseWarning(ApiWarningCode.IDAuthenticationDisabled);
            }

            // A wrong password only warns; the connection is still made.
            CheckPassword(OptionDataType.OtpCfExAreaProtectCode, SecurityType.CfEx, ApiWarningCode.AuthenticationFailureCode);
            CheckPassword(OptionDataType.OtpDfExAreaProtectCode, SecurityType.DfEx, ApiWarningCode.AuthenticationFailureData);
        }

        /// <summary>
        /// Called by erase, write, verify and read of memory: a TrustZone device in SSD takes them
        /// only after WriteState(Dlm) in the same connection.
        /// </summary>
        internal void CheckMemoryAccess()
        {
            if (Device != null && Device.HasTrustZone && State.Lifecycle == DlmStateType.Ssd && !_dlmStepDone)
            {
                throw new RfpException(ResultCodes.DeviceError, "In SSD the device takes memory commands only after the transition to DLM");
            }
        }

        private void CheckPassword(OptionDataType option, SecurityType type, ApiWarningCode warning)
        {
            if (State.Options.TryGetValue(option, out var stored) && !IsBlank(stored)
                && ConnectInfo.TryGetValue(type, out var given) && !given.SequenceEqual(stored))
            {
                RaiseWarning(warning);
            }
        }

        /// <summary>
        /// The buffer's user keys with the area that holds each; all are checked before the first
        /// is touched, so a key outside memory leaves the device as it was.
        /// </summary>
        private List<(AreaType Area, AddressRange Range, byte[] Bytes)> UserKeysToAccess(HexBuffer data)
        {
            if (!Device.HasTrustZone)
            {
                throw new RfpException(ResultCodes.NotSupported, Messages.NotSupportFunction("User key"));
            }
            CheckMemoryAccess();
            return data.UserKeys.OrderBy(k => k.Key).Select(k =>
            {
                var range = new AddressRange(k.Key, (uint)Math.Min(uint.MaxValue, (long)k.Key + k.Value.Length - 1));
                var area = Device.Memory.Areas.FirstOrDefault(a => a.Address <= range.Start && range.End <= a.EndAddress)
                    ?? throw new RfpException(ResultCodes.FileSizeOver, $"User key at {k.Key:X8} lies outside the device memory");
                return (area.Area, range, k.Value);
            }).ToList();
        }

        /// <summary>
        /// The buffer's options to write or verify; one the device does not have is refused, and
        /// -noverify-id leaves the ID out.
        /// </summary>
        private List<OptionDataType> OptionsToAccess(HexBuffer data, AreaType area, FlashFlags flags)
        {
            RequireFlashOption(area);
            var unsupported = data.Options.Keys.Where(t => !Device.SupportedFlashOptions.Contains(t)).ToList();
            if (unsupported.Count > 0)
            {
                throw new RfpException(ResultCodes.NotSupported, Messages.NotSupportFunction(unsupported[0].DisplayName()));
            }
            return data.Options.Keys.Where(t => t != OptionDataType.ID || !flags.HasFlag(FlashFlags.SkipVerifyID)).ToList();
        }

        private void WriteOption(OptionDataType type, byte[] value)
        {
            RaiseAreaChanged(new FlashAreaChangedEventArgs(type));
            if (type == OptionDataType.ProtectFlags)
            {
                var set = (ProtectFlags)ToWord(value);
                foreach (var flag in Enum.GetValues<ProtectFlags>().Where(f => set.HasFlag(f)))
                {
                    RaiseAreaChanged(new FlashAreaChangedEventArgs(flag));
                }
            }
            SendCommand(CmdWriteOption, (uint)type, value.Length, value);
            if (type == OptionDataType.SecurityPolicy)
            {
                MoveState((DlmStateType)ToWord(value));
            }
            else
            {
                (IsKey(type) ? State.InjectedKeys : State.Options)[type] = value;
            }
        }

        /// <summary>
        /// The option as the device holds it: the state option is the present lifecycle state and
        /// the key options are the injected keys.
        /// </summary>
        private byte[] StoredOption(OptionDataType type)
        {
            if (type == OptionDataType.SecurityPolicy)
            {
                return ((uint)State.Lifecycle).UIntToByte();
            }
            return (IsKey(type) ? State.InjectedKeys : State.Options).TryGetValue(type, out var value)
                ? value.ToArray()
                : BlankOption(type);
        }

        /// <summary>
        /// What a never written option reads as, sized after its -fo format.
        /// </summary>
        private static byte[] BlankOption(OptionDataType type) => type switch
        {
            OptionDataType.OpBtArea or OptionDataType.OpBtExArea => Filled(8 * 4, 0xFF),
            OptionDataType.AccessWindow or OptionDataType.ReadProtect or OptionDataType.ReadOnlyArea or OptionDataType.OTPArea => Filled(2 * 4, 0xFF),
            OptionDataType.ExFlashBoundary => Filled(5 * 4, 0xFF),
            OptionDataType.SecurityFlags or OptionDataType.ProtectFlags or OptionDataType.ReadProtectFlags or OptionDataType.ExtraOptionFlags => Filled(4, 0),
            OptionDataType.ExOption => Filled(13, 0xFF),
            // ID, passwords and keys.
            _ => Filled(16, 0xFF),
        };

        /// <summary>
        /// Throws unless the lifecycle can move from the present state to the target.
        /// </summary>
        private void CheckMove(DlmStateType target)
        {
            var from = State.Lifecycle;
            var fromIndex = Array.IndexOf(Lifecycle, from);
            if (target == from
                || (target == DlmStateType.Dlm && from == DlmStateType.Ssd)
                || (fromIndex >= 0 && Array.IndexOf(Lifecycle, target) > fromIndex)
                || (target == DlmStateType.RmaReq && fromIndex >= 0 && fromIndex <= 2)
                || (target == DlmStateType.RmaAck && from == DlmStateType.RmaReq))
            {
                return;
            }

            // Only these steps back exist, each opened by a key injected before and given now.
            var key = (from, target) switch
            {
                (DlmStateType.Nsecsd, DlmStateType.Ssd) => OptionDataType.SecurityKey,
                (DlmStateType.Dpl, DlmStateType.Nsecsd) => OptionDataType.NonSecurityKey,
                _ => throw new RfpException(ResultCodes.InvalidParameter, $"The state cannot change from {from.DisplayName()} to {target.DisplayName()}"),
            };
            var given = key == OptionDataType.SecurityKey ? SecurityType.SecurityKey : SecurityType.NonSecurityKey;
            if (!State.InjectedKeys.TryGetValue(key, out var injected)
                || !ConnectInfo.TryGetValue(given, out var code) || !code.SequenceEqual(injected))
            {
                throw new RfpException(ResultCodes.AuthenticationError,
                    $"The state change from {from.DisplayName()} to {target.DisplayName()} needs the injected {key.DisplayName()}");
            }
        }

        private void MoveState(DlmStateType target)
        {
            CheckMove(target);
            if (target == DlmStateType.Dlm)
            {
                _dlmStepDone = true;
            }
            else
            {
                State.Lifecycle = target;
            }
        }

        private void RequireTrustZone()
        {
            RequireConnected();
            if (!Device.HasTrustZone)
            {
                throw new RfpException(ResultCodes.NotSupported, Messages.NotSupportFunction("State transition"));
            }
        }

        private static void RequireFlashOption(AreaType area)
        {
            if (area != AreaType.FlashOption)
            {
                throw new RfpException(ResultCodes.NotSupported, Messages.NotSupportFunction(area.ToString()));
            }
        }

        /// <summary>
        /// One operation over its items with begin, progress and end events; end is raised even
        /// when a step fails, so the progress bar never stays open.
        /// </summary>
        private void Run<T>(EventProcessType process, IReadOnlyList<T> items, Action<T> step)
        {
            RaiseBegin(process);
            try
            {
                for (var i = 0; i < items.Count; i++)
                {
                    step(items[i]);
                    RaiseProgress((i + 1) * 100 / items.Count);
                }
                if (items.Count == 0)
                {
                    RaiseProgress(100);
                }
            }
            finally
            {
                RaiseEnd();
            }
        }

        private static bool IsKey(OptionDataType type) => type == OptionDataType.SecurityKey || type == OptionDataType.NonSecurityKey || type == OptionDataType.RmaKey;
        private static bool IsBlank(byte[] data) => data.All(b => b == 0xFF);
        private static byte[] Filled(int length, byte value) => Enumerable.Repeat(value, length).ToArray();
        private static uint ToWord(byte[] data) => data.Length >= 4 ? BinaryPrimitives.ReadUInt32LittleEndian(data) : 0xFFFFFFFF;
    }
}
