/*
 * Puts a GZip layer between the WCF transport and an inner message encoder. The binding element
 * stands in for the inner encoding element, its factory hands out one GZipMessageEncoder, and that
 * encoder decompresses requests starting with the GZip header bytes and compresses replies whose
 * HTTP response property asks for gzip. Content types, message version and properties are all
 * answered by the inner encoder. The transport's request size limit is read into the binding
 * element when the listener is built, then copied into the factory and encoder, where it caps both
 * the raw and the decompressed request.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Xml;

namespace NetsuiteWebservice
{
    /// <summary>
    /// Wraps a message encoding binding element (the web message encoding) so that replies whose HTTP response
    /// property carries Content-Encoding gzip are compressed, and gzip-compressed requests are decompressed.
    /// </summary>
    public class GZipMessageEncodingBindingElement : MessageEncodingBindingElement, IPolicyExportExtension
    {
        private readonly MessageEncodingBindingElement innerBindingElement;
        /// <summary>
        /// Stays 0 until BuildChannelListener reads it from the transport element.
        /// </summary>
        private long maxReceivedMessageSize;

        public GZipMessageEncodingBindingElement(MessageEncodingBindingElement messageEncoderBindingElement)
        {
            innerBindingElement = messageEncoderBindingElement;
        }

        public override MessageVersion MessageVersion
        {
            get { return innerBindingElement.MessageVersion; }
            set { innerBindingElement.MessageVersion = value; }
        }

        public override MessageEncoderFactory CreateMessageEncoderFactory()
        {
            // Copies the size limit stored by BuildChannelListener at this moment; with the
            // initial 0, any non-empty request would exceed it.
            return new GZipMessageEncoderFactory(innerBindingElement.CreateMessageEncoderFactory(), maxReceivedMessageSize);
        }

        public override BindingElement Clone()
        {
            // Only the inner element is cloned; the clone reads the size limit anew when it builds
            // its own listener.
            return new GZipMessageEncodingBindingElement((MessageEncodingBindingElement)innerBindingElement.Clone());
        }

        public override T GetProperty<T>(BindingContext context)
        {
            // The inner element's answer wins; the base class is asked only when it gives null.
            return innerBindingElement.GetProperty<T>(context) ?? base.GetProperty<T>(context);
        }

        public override IChannelListener<TChannel> BuildChannelListener<TChannel>(BindingContext context)
        {
            // The transport's limit on a request holds for it once it is decompressed too
            maxReceivedMessageSize = context.RemainingBindingElements.Find<TransportBindingElement>().MaxReceivedMessageSize;
            // Adding this element to the binding parameters is how the transport, built next by
            // BuildInnerChannelListener, finds the encoding to use.
            context.BindingParameters.Add(this);
            return context.BuildInnerChannelListener<TChannel>();
        }

        public override bool CanBuildChannelListener<TChannel>(BindingContext context)
        {
            // Same registration as in BuildChannelListener, so the check sees this encoding
            // element too.
            context.BindingParameters.Add(this);
            return context.CanBuildInnerChannelListener<TChannel>();
        }

        void IPolicyExportExtension.ExportPolicy(MetadataExporter exporter, PolicyConversionContext policyContext)
        {
            XmlDocument policyDocument = new XmlDocument();
            // Advertises GZip support in exported metadata as a single binding assertion element.
            policyContext.GetBindingAssertions().Add(policyDocument.CreateElement(GZipMessageEncodingPolicyConstants.GZipEncodingPrefix, GZipMessageEncodingPolicyConstants.GZipEncodingName, GZipMessageEncodingPolicyConstants.GZipEncodingNamespace));
        }
    }

    public class GZipMessageEncoderFactory : MessageEncoderFactory
    {
        /// <summary>
        /// One encoder is shared by every channel this factory serves.
        /// </summary>
        private readonly MessageEncoder gzipEncoder;

        public GZipMessageEncoderFactory(MessageEncoderFactory innerFactory, long maxReceivedMessageSize)
        {
            gzipEncoder = new GZipMessageEncoder(innerFactory.Encoder, maxReceivedMessageSize);
        }

        public override MessageEncoder Encoder
        {
            get { return gzipEncoder; }
        }

        public override MessageVersion MessageVersion
        {
            get { return gzipEncoder.MessageVersion; }
        }
    }

    /// <summary>
    /// Hands every message to the inner encoder's Stream overloads (the only ones Mono's web message encoder has),
    /// through a GZip stream where the message is compressed.
    /// </summary>
    public class GZipMessageEncoder : MessageEncoder
    {
        private readonly MessageEncoder innerEncoder;
        private readonly long maxReceivedMessageSize;

        public GZipMessageEncoder(MessageEncoder messageEncoder, long maxReceivedMessageSize)
        {
            innerEncoder = messageEncoder;
            this.maxReceivedMessageSize = maxReceivedMessageSize;
        }

        public override string ContentType
        {
            get { return innerEncoder.ContentType; }
        }

        public override string MediaType
        {
            get { return innerEncoder.MediaType; }
        }

        public override MessageVersion MessageVersion
        {
            get { return innerEncoder.MessageVersion; }
        }

        public override bool IsContentTypeSupported(string contentType)
        {
            return innerEncoder.IsContentTypeSupported(contentType);
        }

        public override T GetProperty<T>()
        {
            return innerEncoder.GetProperty<T>();
        }

        public override Message ReadMessage(Stream stream, int maxSizeOfHeaders, string contentType)
        {
            // The request is first copied in full under the size limit, so its first bytes can be
            // inspected and the inner encoder gets a seekable stream.
            MemoryStream messageStream = new MemoryStream();
            copyMessageStream(stream, messageStream);
            messageStream.Position = 0;

            // A request is decompressed only when it starts with the GZip magic bytes
            byte[] messageBytes = messageStream.GetBuffer();
            // GetBuffer can be longer than the data, hence the Length check; a request of two
            // bytes or fewer is never decompressed.
            if (messageStream.Length > 2 && messageBytes[0] == 0x1f && messageBytes[1] == 0x8b)
            {
                MemoryStream decompressedStream = new MemoryStream();
                // The decompressed copy goes through the same limit, so a small compressed body
                // that expands past it is rejected too.
                using (GZipStream gzipStream = new GZipStream(messageStream, CompressionMode.Decompress))
                {
                    copyMessageStream(gzipStream, decompressedStream);
                }
                decompressedStream.Position = 0;
                messageStream = decompressedStream;
            }

            // contentType is passed unchanged, so the inner encoder sees the request's own content
            // type.
            return innerEncoder.ReadMessage(messageStream, maxSizeOfHeaders, contentType);
        }

        // Mono's transport hands on the request stream without its size limit: the copy stops once the request is over it, with
        // an I/O error, on which Mono's receive loop drops the request and goes on (any other exception there ends the process)
        private void copyMessageStream(Stream sourceStream, MemoryStream messageStream)
        {
            byte[] buffer = new byte[4096];
            int bytesRead;
            while ((bytesRead = sourceStream.Read(buffer, 0, buffer.Length)) > 0)
            {
                messageStream.Write(buffer, 0, bytesRead);
                // Checked after each 4096-byte chunk, so the copy holds at most one chunk beyond
                // the limit before it throws.
                if (messageStream.Length > maxReceivedMessageSize)
                {
                    throw new IOException("The request is larger than the maximum message size of " + maxReceivedMessageSize + " bytes.");
                }
            }
        }

        public override Message ReadMessage(ArraySegment<byte> buffer, BufferManager bufferManager, string contentType)
        {
            // Wraps the pooled bytes without copying them; writable false keeps them read-only.
            MemoryStream messageStream = new MemoryStream(buffer.Array, buffer.Offset, buffer.Count, false);
            Message message = ReadMessage(messageStream, int.MaxValue, contentType);
            // The buffer can go back to the pool here because the Stream overload has already
            // copied every byte into its own MemoryStream.
            bufferManager.ReturnBuffer(buffer.Array);
            return message;
        }

        public override void WriteMessage(Message message, Stream stream)
        {
            // Mono's web message encoder throws on a fault message, on a pool thread that ends the process: the transport answers a fault with HTTP status 500
            if (message.IsFault)
            {
                return;
            }

            object responseProperty;
            // Only an exact, case-sensitive gzip value compresses; a reply with no HTTP response
            // property, or another encoding, is written uncompressed.
            if (message.Properties.TryGetValue(HttpResponseMessageProperty.Name, out responseProperty) && ((HttpResponseMessageProperty)responseProperty).Headers[HttpResponseHeader.ContentEncoding] == ESDWebServiceConstants.ESD_ENDPOINT_RESPONSE_COMPRESSION_GZIP)
            {
                // leaveOpen true keeps the transport's stream open, and disposing the GZip stream
                // at the end of the block writes its trailer before the reply goes out.
                using (GZipStream gzipStream = new GZipStream(stream, CompressionMode.Compress, true))
                {
                    innerEncoder.WriteMessage(message, gzipStream);
                }
            }
            else
            {
                innerEncoder.WriteMessage(message, stream);
            }
        }

        public override ArraySegment<byte> WriteMessage(Message message, int maxMessageSize, BufferManager bufferManager, int messageOffset)
        {
            // The message is written to memory first, because its final, possibly compressed, size
            // is known only after writing.
            MemoryStream messageStream = new MemoryStream();
            WriteMessage(message, messageStream);

            // TakeBuffer may return a larger array; the segment's count marks the real length, and
            // the first messageOffset bytes stay free for the caller.
            byte[] messageBuffer = bufferManager.TakeBuffer(messageOffset + (int)messageStream.Length);
            Array.Copy(messageStream.GetBuffer(), 0, messageBuffer, messageOffset, (int)messageStream.Length);
            return new ArraySegment<byte>(messageBuffer, messageOffset, (int)messageStream.Length);
        }
    }
}
