using System;
using System.IO;
using Fendavel.MInfraIS2.Info;
using MInfraIS2Mgmt.MIOBDatabase;

/// <summary>
/// A caller's business object: one device with its name and port.
/// </summary>
public class Device : CMIOB_BaseOb
{
    public string Name { get; set; }
    public int Port { get; set; }
}

/// <summary>
/// Usage: FOLDER NAME... Reads the devices stored in FOLDER, adds one device for each NAME, saves
/// all and lists them.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        string folder = args[0];
        Directory.CreateDirectory(folder);
        BasePersistent<Device, string> store = new BasePersistent<Device, string>(folder, "Device");
        foreach (PersitObject<Device> perObj in store.Read_CMIOB2Dict())
        {
            store.AddExist(perObj._CMIOB_Obj.Name, perObj);
        }
        for (int i = 1; i < args.Length; i++)
        {
            PersitObject<Device> perObj = new PersitObject<Device>();
            perObj._CMIOB_Obj = new Device { Name = args[i], LastModifiedDateTime = DateTime.Now };
            store.AddNew(args[i], perObj);
        }
        store.SaveAllCMIOB_Obj();
        foreach (Device device in store.GetActualObjects())
        {
            Console.WriteLine(device.Name + " " + device.Port + " " + device.LastModifiedDateTime);
        }
    }
}
