// Stand-in for the CDS device provisioning (DCF) adapter: devices and firmware entries kept in the
// stand-in's store under "DcfDevices" and "FirmwareDcfs".
using System.Collections.Generic;
using ConfigDataService.StandIn;
using IpPbx.Configuration.Model.Entities;

namespace IpPbx.Configuration.Controller.Adapter
{
    public class DcfDataAdapter
    {
        public DcfDataAdapter(string connectionString)
        {
        }

        /// <summary>
        /// Sets the action on every device; returns the devices.
        /// </summary>
        public List<DcfDevice> UpdateDevicesSetAction(DcfDeviceAction action, bool resetFirmwareSync)
        {
            return StoreList.Update<DcfDevice>(DcfDevice.StoreKey, devices => devices.ForEach(x =>
            {
                x.Action = action;
                x.ResetFirmwareSync = resetFirmwareSync;
            }));
        }

        public List<FirmwareDcf> GetFirmwareDcfs()
        {
            return StoreList.Read<FirmwareDcf>(FirmwareDcf.StoreKey);
        }

        /// <summary>
        /// Adds the firmware entries, replacing those of the same model and version.
        /// </summary>
        public void AddFirmwareDcf(List<FirmwareDcf> firmwareDcfs)
        {
            StoreList.Update<FirmwareDcf>(FirmwareDcf.StoreKey, list =>
            {
                foreach (var firmware in firmwareDcfs)
                {
                    list.RemoveAll(x => x.Model == firmware.Model && x.Version == firmware.Version);
                    list.Add(firmware);
                }
            });
        }
    }
}
