/*
 * Signature that every command handler in the dispatch table must match.
 */
using System;
using Evritra.VantageService.Utilities.Contract;

namespace BrariRo.Entry
{
    public delegate Response CommandHandler(string payload, Action<Response> progressCallback = null);
}
