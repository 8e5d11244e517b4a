/*
 * Covers three utilities: RpcClientWrapper answering from a stubbed rpc table, EventDrivenQueue
 * handing out items and waiting with an idle action, and SystemSecureFolder on a machine without
 * NTFS ACLs. The rpc stub maps a contract, then a command, to a response. When the stub is not
 * JSON at all, the wrapper yields null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Evritra.VantageService.Utilities.CollectionUtil;
using Evritra.VantageService.Utilities.FileSystemUtil;
using Evritra.VantageService.Utilities.Messaging;
using Xunit;

namespace Evritra.Vantage.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void RpcClientWrapperReturnsTheServicesResponse()
        {
            TestMachine.Stubs(@"{ ""rpc"": { ""Evritra.Vantage.AddinSetting"": { ""Read"": { ""response"": { ""payload"": ""on"" } } } } }");
            var wrapper = new RpcClientWrapper();

            var read = wrapper.SendRequest("Evritra.Vantage.AddinSetting", "Read", "Theme");
            Assert.Equal(0, read.ErrorCode);
            Assert.Equal("on", read.Payload);

            TestMachine.Stubs("not json");
            Assert.Null(wrapper.SendRequest("Evritra.Vantage.AddinSetting", "Read", "Theme"));
        }

        [Fact]
        public void EventDrivenQueueHandsOutItemsInOrderAndWaitsForThem()
        {
            var queue = new EventDrivenQueue<string>();
            var seen = new List<string>();
            queue.Enqueue("first");
            queue.Enqueue("second");

            // The callback's true makes TryDequeue report success. The out overload then takes the
            // next item, which shows the order is first in, first out.
            Assert.True(queue.TryDequeue(item => { seen.Add(item); return true; }));
            Assert.True(queue.TryDequeue(out var second));
            Assert.Equal(new[] { "first", "second" }, new[] { seen[0], second });

            // nothing queued: false, or the idle action's answer
            Assert.False(queue.TryDequeue(item => true, intervalTimeout: 10));
            Assert.True(queue.TryDequeue(item => false, () => true, 10));

            var idleCalls = 0;
            // The item is enqueued about 100 ms later, so the out overload has to keep waiting in
            // 10 ms steps and call the idle action at least once before the item arrives.
            var later = new Thread(() => { Thread.Sleep(100); queue.Enqueue("later"); });
            later.Start();
            Assert.True(queue.TryDequeue(out var third, () => idleCalls++, 10));
            Assert.Equal("later", third);
            Assert.True(idleCalls > 0);
            later.Join();

            // Disposing twice, and enqueueing after disposal, must both pass without an exception.
            queue.Dispose();
            queue.Enqueue("ignored");
            queue.Dispose();
        }

        [Fact]
        public void SystemSecureFolderCreatesTheFolderButCannotSetItsAclHere()
        {
            var folder = Path.Combine(TestMachine.Folder, "secure", "data");
            // NTFS ACLs and owners do not exist here: the folder is made, its ACL and owner cannot be set
            Assert.False(SystemSecureFolder.CreateFolder(folder));
            Assert.True(Directory.Exists(folder));

            var file = Path.Combine(folder, "kept.txt");
            File.WriteAllText(file, "x");
            // The read-only file shows that the folder survives the failed call, and that
            // SafeDeleteDirectory on the parent still removes the folder together with its
            // contents.
            new FileInfo(file).IsReadOnly = true;
            // an existing folder whose ACL cannot be read is neither taken over nor deleted
            Assert.False(SystemSecureFolder.CreateFolderSystemAccessOnly(folder));
            Assert.True(File.Exists(file));
            Assert.False(SystemSecureFolder.SetDirectoryOwnerSystem(folder));

            SystemSecureFolder.SafeDeleteDirectory(Path.GetDirectoryName(folder));
            Assert.False(Directory.Exists(folder));
        }
    }
}
