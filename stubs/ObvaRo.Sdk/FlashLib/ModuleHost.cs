// Stands in for the device SDK's module host protocol: native messages to modules of a module adaptor / XS.
using System;
using System.Collections.Generic;
using System.Linq;
using ObvaRo.RRSystem.FlashLib;
using ObvaRo.Simulation;

namespace ObvaRo.Module
{
    public interface IModuleHost
    {
        ModuleHostProtocolHandler ModuleHostProtocolHandler { get; }

        bool ResetModule(int moduleId, bool factory);
    }

    public class ModuleResponse
    {
        public enum StatusEnum : byte { Success = 0, NoSuchModule = 1 }

        public ModuleResponse(StatusEnum status, byte[] data)
        {
            Status = status;
            Data = data;
        }

        public StatusEnum Status { get; }

        // Reply bytes: module id, message type, native status, then the reply data.
        public byte[] Data { get; }
    }

    public class ModuleHostProtocolHandler
    {
        readonly SimDevice host;
        readonly Dictionary<int, Action<ModuleResponse>> moduleHandlers = new Dictionary<int, Action<ModuleResponse>>();

        public ModuleHostProtocolHandler(SimDevice host)
        {
            this.host = host;
        }

        public void AddModuleMessageHandler(int moduleId, Action<ModuleResponse> handler)
        {
            lock (moduleHandlers) moduleHandlers[moduleId] = handler;
        }

        // Hands incoming messages back to the host's own handler: module replies are no longer routed to module handlers.
        public void AddIncomingMessageHandler()
        {
            lock (moduleHandlers) moduleHandlers.Clear();
        }

        public void SendNativeModuleMessage(int moduleId, NativeMessageType cmd, byte[] data)
        {
            var module = host.Modules.FirstOrDefault(m => m.PositionId == moduleId);
            ModuleResponse response;
            if (module == null)
            {
                response = new ModuleResponse(ModuleResponse.StatusEnum.NoSuchModule, new byte[0]);
            }
            else
            {
                var reply = module.Flash.Handle(cmd, data, true);
                response = new ModuleResponse(ModuleResponse.StatusEnum.Success,
                    new[] { (byte)moduleId, (byte)cmd, reply.nativeMsgType }.Concat(reply.data).ToArray());
            }
            Action<ModuleResponse> handler;
            lock (moduleHandlers) moduleHandlers.TryGetValue(moduleId, out handler);
            handler?.Invoke(response);
        }
    }
}
