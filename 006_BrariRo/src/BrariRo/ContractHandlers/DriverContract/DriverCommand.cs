namespace BrariRo.ContractHandlers.DriverContract
{
    class DriverCommand
    {
    }
}
