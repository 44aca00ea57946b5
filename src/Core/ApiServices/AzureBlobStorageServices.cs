using System.IO;
using System.Threading.Tasks;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using zenvevan.Models.Constants;

namespace zenvevan.Core.ApiServices
{
    /// <summary>
    /// Stores the files sent in a task chat in the blob container, where the other members of the
    /// chat download them by URL.
    /// </summary>
    public class AzureBlobStorageServices
    {
        private readonly BlobContainerClient container;

        public AzureBlobStorageServices()
        {
            container = new BlobContainerClient(ApiConstants.BlobStorage, ApiConstants.BlobContainer);
        }

        /// <summary>
        /// Uploads the stream as the blob with this name, replacing one of the same name, and
        /// returns the blob's URL. The container is created on first use with public read access to
        /// its blobs.
        /// </summary>
        public async Task<string> UploadImage(Stream stream, string name)
        {
            await container.CreateIfNotExistsAsync(PublicAccessType.Blob).ConfigureAwait(false);
            var blob = container.GetBlobClient(name);
            await blob.UploadAsync(stream, true).ConfigureAwait(false);
            return blob.Uri.AbsoluteUri;
        }
    }
}
