// The device stand-in's console: `dotnet run --project stubs/Device -- [--data DIR]`, one command a line.
using System;
using System.IO;

namespace Device
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int index = Array.IndexOf(args, "--data");
            var data = index >= 0 && index + 1 < args.Length ? Path.GetFullPath(args[index + 1]) : Directory.CreateTempSubdirectory("valnetra-device").FullName;
            Console.WriteLine("device data: " + data);
            var phone = new Phone(data);
            Console.WriteLine(phone.Execute("screen"));
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                try
                {
                    Console.WriteLine(phone.Execute(line));
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
            }
        }
    }
}
