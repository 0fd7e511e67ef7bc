/*
 * Turns audio endpoint notifications for added, removed, state-changed and default devices into
 * one DevicesChanged event. Any exception thrown by a handler is logged rather than passed out of
 * the notification method.
 */
using System;
using System.Diagnostics;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;

namespace ScreenRecorderPlus.Core.Record.Audio
{
    public class NotificationClientImplementation : IMMNotificationClient
    {
        public Action<string> SendChangeAudioChennel { get;set;}
        /// <summary>
        /// Receives the data flow and device id. Add, remove and state notifications have no
        /// direction, so they report DataFlow.All.
        /// </summary>
        internal event Action<DataFlow, string> DevicesChanged;

        private void Signal(DataFlow flow, string deviceId)
        {
            try
            {
                DevicesChanged?.Invoke(flow, deviceId);
            }
            catch (Exception e)
            {
                Trace.TraceError("Audio endpoint notification failed: {0}", e);
            }
        }

        public void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
        {
            // Only Multimedia default changes are forwarded. Console and Communications role
            // changes raise nothing.
            if (role == Role.Multimedia)
            {
                Signal(flow, defaultDeviceId);
            }
        }

        public void OnDeviceAdded(string deviceId)
        {
            Signal(DataFlow.All, deviceId);
        }

        public void OnDeviceRemoved(string deviceId)
        {
            Signal(DataFlow.All, deviceId);
        }

        public void OnDeviceStateChanged(string deviceId, DeviceState state)
        {
            Signal(DataFlow.All, deviceId);
        }

        /// <summary>
        /// Property changes are ignored and raise no event.
        /// </summary>
        public void OnPropertyValueChanged(string deviceId, PropertyKey key)
        {
        }


    }
}
