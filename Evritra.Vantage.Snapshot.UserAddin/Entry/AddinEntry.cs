/*
 * Exposes the add-in to MEF as an IAddin under a fixed name and hands each request, with its
 * progress callback, to RequestDispatcher.
 */
using Evritra.VantageService.Utilities.Addin;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;

namespace Evritra.Vantage.Snapshot.UserAddin.Entry
{
    /// <summary>
    /// The Export attribute lets a MEF container discover this class by the IAddin contract.
    /// </summary>
    [Export(typeof(Evritra.Vantage.Addin.IAddin))]
    public class AddinEntry : AddinBase
    {
        public override string Name => "LandeNia";

        public override VantageService.Utilities.Contract.Response HandleRequest(VantageService.Utilities.Contract.Request req, Action<VantageService.Utilities.Contract.Response> progressCallback)
        {
            return RequestDispatcher.HandleRequest(req, progressCallback);
        }
    }
}
