namespace BrariRo.ContractHandlers.OsContract
{
    class OsCommand
    {
    }
}
