// Stand-in for the Vantage service's add-in contracts (the host is not part of this project).
using System;

namespace Evritra.Vantage.Addin
{
    public interface IAddin
    {
        string Name { get; }

        string HandleRequest(string request, Action<string> progress);
    }

    public interface IAddinInstallation
    {
        void Install(string previousVersion);

        void Uninstall();
    }
}
