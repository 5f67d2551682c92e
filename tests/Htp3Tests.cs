/*
 * Drives the htp3 scheduler directly: two schedulers in this process exchange a collection
 * registered with the directory service, and the HTTP endpoint is probed with a WebClient.
 * MakeCollection writes a random 600000-byte file and a five-byte file into a folder and hashes
 * them into block data. It then registers them and stores the returned id on the collection. Each
 * test adds that collection to one or more schedulers, with the third argument true on the source
 * side and false on the target side, and polls with Programs.WaitFor for the outcome. The class
 * joins the "directory" collection, so the directory fixture is set up before it runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using htp3.model;
using htp3.scheduler;
using htp3.scheduler.model;
using htp3.util;
using Xunit;

namespace Tests
{
    [Collection("directory")]
    public class Htp3Tests
    {
        /// <summary>
        /// One generator serves every MakeCollection call, so each collection gets fresh random
        /// content.
        /// </summary>
        static readonly Random random = new Random();

        /// <summary>A registered collection of a file of three blocks and a small one.</summary>
        static Collection MakeCollection(string folder)
        {
            var big = new byte[600000];
            random.NextBytes(big);
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            System.IO.File.WriteAllBytes(Path.Combine(folder, "sub", "big.bin"), big);
            System.IO.File.WriteAllText(Path.Combine(folder, "small.txt"), "small");
            var collection = new Collection { Name = "two", Directories = new[] { Programs.DirectoryUrl } };
            // Files keep the order GetFilesRecursively returns; the tests rely on small.txt being
            // index 0 and sub/big.bin index 1.
            collection.Files = FileUtility.GetFilesRecursively(folder).Select(path => new htp3.model.File
            {
                Path = FileUtility.GetRelativePath(folder, path),
                Block = FileUtility.GenerateBlockData(path)
            }).ToArray();
            collection.Id = new Htp3Directory(Programs.DirectoryUrl).RegisterCollection(collection).CollectionId;
            return collection;
        }

        static Scheduler StartScheduler(float shareRatio = 1)
        {
            // Each scheduler listens on its own free port, so several can run in one process.
            var scheduler = new Scheduler(Programs.FreePort()) { ShareRatio = shareRatio };
            scheduler.Start();
            return scheduler;
        }

        [Fact]
        public void ASchedulerDownloadsACollectionFromAnother()
        {
            string source = Programs.TempFolder(), target = Programs.TempFolder();
            Collection collection = MakeCollection(source);
            Assert.Equal(Path.Combine("sub", "big.bin"), collection.Files[1].Path);
            Assert.Equal(3, collection.Files[1].Block.Blocks.Length);
            Scheduler host = StartScheduler(), peer = StartScheduler();
            SchedulerCollection hosted = host.AddCollection(collection, source, true);
            SchedulerCollection downloaded = peer.AddCollection(collection, target, false);
            // Adding the same collection a second time to one scheduler throws.
            Assert.Throws<Exception>(() => peer.AddCollection(collection, target, false));

            Programs.WaitFor(() => downloaded.IsComplete);
            foreach (var file in collection.Files)
                Assert.Equal(System.IO.File.ReadAllBytes(Path.Combine(source, file.Path)),
                             System.IO.File.ReadAllBytes(Path.Combine(target, file.Path)));
            // Once the download completes, each side has exactly one endpoint connection for the
            // collection.
            Assert.Single(peer.ConnectionManager.FindEndpointConnectionsByCollection(downloaded));
            Assert.Single(host.ConnectionManager.FindEndpointConnectionsByCollection(hosted));
            host.RemoveCollection(hosted);
            peer.RemoveCollection(downloaded);
        }

        [Fact]
        public void ABlockThatFailsItsHashIsRefused()
        {
            string source = Programs.TempFolder(), target = Programs.TempFolder();
            Collection collection = MakeCollection(source);
            Block small = collection.Files[0].Block;
            System.IO.File.WriteAllText(Path.Combine(target, "small.txt"), "smalL");
            SchedulerCollection scheduled = StartScheduler().AddCollection(collection, target, false);
            // The existing small.txt differs by one letter, so its hash does not match and the
            // file is not marked as had.
            Assert.False(scheduled.Files[0].Have);

            // Five arbitrary bytes fail the hash check, and the exception reports the block id it
            // expected. Neither the existing file nor big.bin is touched.
            var refused = Assert.Throws<HashCheckFailedException>(() => scheduled.Write(small.Id, new byte[] { 1, 2, 3, 4, 5 }));
            Assert.Equal(small.Id, refused.Expected);
            Assert.Equal("smalL", System.IO.File.ReadAllText(Path.Combine(target, "small.txt")));
            Assert.False(System.IO.File.Exists(Path.Combine(target, "sub", "big.bin")));

            // The real bytes of small.txt pass the hash and replace the wrong content.
            scheduled.Write(small.Id, System.IO.File.ReadAllBytes(Path.Combine(source, "small.txt")));
            Assert.True(scheduled.Files[0].Have);
            Assert.Equal("small", System.IO.File.ReadAllText(Path.Combine(target, "small.txt")));
        }

        [Fact]
        public void AHostStopsSendingAtItsShareRatio()
        {
            string source = Programs.TempFolder(), target = Programs.TempFolder();
            Collection collection = MakeCollection(source);
            Scheduler host = StartScheduler(0.3f);
            SchedulerCollection hosted = host.AddCollection(collection, source, true);
            SchedulerCollection downloaded = StartScheduler().AddCollection(collection, target, false);

            // After the limit is reached the test waits three more seconds, so any further sending
            // would show up in BytesSent.
            Programs.WaitFor(() => hosted.SendLimitReached);
            System.Threading.Thread.Sleep(3000);
            long size = collection.Files.Sum(f => f.Block.Length);
            // The size is 600000 + 5 = 600005 bytes, so 0.3 of it truncates to 180001. The allowed
            // range is therefore 180001 to 442145, which is 262144 bytes of slack over the exact
            // ratio.
            Assert.InRange(hosted.BytesSent, (long)(0.3 * size), (long)(0.3 * size) + 262144);
            Assert.False(downloaded.IsComplete);
            // A host past its limit offers nothing for the collection in its handshake reply.
            Assert.Empty(Handshake(host, collection.Id).Offers);
        }

        static Handshake Handshake(Scheduler scheduler, byte[] want)
        {
            // Posts a serialized Handshake that wants one collection id to the scheduler's
            // /handshake path and deserializes the reply as a Handshake.
            byte[] answer = new WebClient().UploadData("http://localhost:" + scheduler.Port + "/handshake", "POST",
                Serializer.SerializeObject(new Handshake { Wants = new[] { want } }));
            return (Handshake)Serializer.DeserializeObject(answer, typeof(Handshake));
        }

        [Fact]
        public void TheServerAnswersPlainHttpRequests()
        {
            Scheduler scheduler = StartScheduler();
            Assert.Empty(Handshake(scheduler, new byte[] { 1 }).Offers);
            var client = new WebClient();
            // WebClient throws WebException on an error status, so the code is read from the
            // exception's response: 404 for an unknown path and 403 for the /block/00/00 request.
            var missing = Assert.Throws<WebException>(() => client.DownloadData("http://localhost:" + scheduler.Port + "/nothing"));
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)missing.Response).StatusCode);
            var refused = Assert.Throws<WebException>(() => client.DownloadData("http://localhost:" + scheduler.Port + "/block/00/00"));
            Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)refused.Response).StatusCode);
        }
    }
}
