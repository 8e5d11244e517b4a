namespace BrariRo.ContractHandlers.HandwareContract
{
    class HardwareCommand
    {
    }
}
