// The device stand-in: see Device.cs. Usage:
//   dotnet run --project stubs/Device [-- --server URL] [--folder DIR]
// Without --server it starts the office server stand-in in this process first.
DeviceStandIn.Device.Run(args);
