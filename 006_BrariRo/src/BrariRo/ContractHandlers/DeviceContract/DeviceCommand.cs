namespace BrariRo.ContractHandlers.DeviceContract
{
    class DeviceCommand
    {
    }
}
