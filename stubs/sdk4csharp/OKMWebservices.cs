// Stand-in for the document server's SDK that keeps the repository in a local folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using com.quasato.sdk4csharp.bean;
using com.quasato.sdk4csharp.exception;
using Document = com.quasato.sdk4csharp.bean.Document;
using PageSize = iTextSharp.text.PageSize;
using Paragraph = iTextSharp.text.Paragraph;
using PdfWriter = iTextSharp.text.pdf.PdfWriter;

namespace com.quasato.sdk4csharp.impl
{
    public class OKMWebservices
    {
        public readonly RepositoryService repository;
        public readonly DocumentService document;
        public readonly FolderService folder;
        public readonly PropertyService property;

        private readonly string host;
        private readonly string user;
        private readonly string password;
        private bool loggedOut;

        /// <summary>
        /// The user and password are stored but never sent or checked in this stub, unlike the
        /// server's SDK, which signs in to the host with them.
        /// </summary>
        public OKMWebservices(string host, string user, string password)
        {
            this.host = host;
            this.user = user;
            this.password = password;
            LocalRepository repo = new LocalRepository(host);
            repository = new RepositoryService(repo);
            document = new DocumentService(repo);
            folder = new FolderService(repo);
            property = new PropertyService(repo);
        }

        public void logout()
        {
            loggedOut = true;
        }
    }

    public class RepositoryService
    {
        private readonly LocalRepository repo;

        internal RepositoryService(LocalRepository repo)
        {
            this.repo = repo;
        }

        public Folder getRootFolder()
        {
            return repo.run(index => DocumentService.toFolder(index.resolveFolder(LocalRepository.RootPath)));
        }

        public string getNodeUuid(string path)
        {
            return repo.run(index =>
            {
                if (path == null || !path.StartsWith("/"))
                {
                    throw new OKMRestException("Invalid repository path: " + path);
                }
                return index.resolve(path).uuid;
            });
        }

        public bool hasNode(string path)
        {
            return repo.run(index =>
            {
                string normalized = NodeIndex.tryNormalize(path);
                return normalized != null && index.exists(normalized);
            });
        }
    }

    public class FolderService
    {
        private readonly LocalRepository repo;

        internal FolderService(LocalRepository repo)
        {
            this.repo = repo;
        }

        public List<Folder> getFolderChildren(string fldId)
        {
            return repo.run(index =>
            {
                List<Folder> result = new List<Folder>();
                foreach (NodeIndex.Entry entry in index.children(index.resolveFolder(fldId), true))
                {
                    result.Add(DocumentService.toFolder(entry));
                }
                return result;
            });
        }
    }

    public class DocumentService
    {
        private readonly LocalRepository repo;

        internal DocumentService(LocalRepository repo)
        {
            this.repo = repo;
        }

        public List<Document> getDocumentChildren(string fldId)
        {
            return repo.run(index =>
            {
                List<Document> result = new List<Document>();
                foreach (NodeIndex.Entry entry in index.children(index.resolveFolder(fldId), false))
                {
                    result.Add(toDocument(entry));
                }
                return result;
            });
        }

        public void checkout(string uuid)
        {
            repo.run(index =>
            {
                NodeIndex.Entry entry = index.resolveDocument(uuid);
                if (!entry.checkedOut)
                {
                    entry.checkedOut = true;
                    index.markChanged();
                }
            });
        }

        public void cancelCheckout(string uuid)
        {
            repo.run(index =>
            {
                NodeIndex.Entry entry = index.resolveDocument(uuid);
                if (!entry.checkedOut)
                {
                    throw new OKMRestException("Document is not checked out: " + entry.path);
                }
                entry.checkedOut = false;
                index.markChanged();
            });
        }

        public Document checkin(string uuid, Stream content, string comment)
        {
            byte[] bytes = readAll(content);
            return repo.run(index =>
            {
                NodeIndex.Entry entry = index.resolveDocument(uuid);
                if (!entry.checkedOut)
                {
                    throw new OKMRestException("Document is not checked out: " + entry.path);
                }
                File.WriteAllBytes(index.localPath(entry.path), bytes);
                entry.checkedOut = false;
                index.markChanged();
                return toDocument(entry);
            });
        }

        public Document createDocument(string folderUuid, string name, Stream content)
        {
            byte[] bytes = readAll(content);
            return repo.run(index =>
            {
                NodeIndex.Entry parent = index.resolveFolder(folderUuid);
                string path = NodeIndex.childPath(parent.path, name);
                if (index.exists(path))
                {
                    throw new OKMRestException("Node already exists: " + path);
                }
                using (FileStream file = new FileStream(index.localPath(path), FileMode.CreateNew, FileAccess.Write))
                {
                    file.Write(bytes, 0, bytes.Length);
                }
                return toDocument(index.entryFor(path));
            });
        }

        public Stream getContent(string uuid)
        {
            return repo.run(index => (Stream)new MemoryStream(File.ReadAllBytes(index.localPath(index.resolveDocument(uuid).path))));
        }

        public Document getDocumentProperties(string uuid)
        {
            return repo.run(index => toDocument(index.resolveDocument(uuid)));
        }

        public Stream getDocumentPdf(string uuid)
        {
            return repo.run(index =>
            {
                NodeIndex.Entry entry = index.resolveDocument(uuid);
                if (!isConvertible(entry.path))
                {
                    throw new OKMRestException("Document cannot be converted to PDF: " + entry.path);
                }
                return (Stream)new MemoryStream(textToPdf(File.ReadAllBytes(index.localPath(entry.path))));
            });
        }

        internal static Document toDocument(NodeIndex.Entry entry)
        {
            Document result = new Document();
            result.uuid = entry.uuid;
            result.path = entry.path;
            result.convertibleToPdf = isConvertible(entry.path);
            return result;
        }

        internal static Folder toFolder(NodeIndex.Entry entry)
        {
            Folder result = new Folder();
            result.uuid = entry.uuid;
            result.path = entry.path;
            return result;
        }

        private static bool isConvertible(string path)
        {
            return path.EndsWith(".txt", StringComparison.OrdinalIgnoreCase);
        }

        // Reads the caller's stream to the end without closing it.
        private static byte[] readAll(Stream content)
        {
            if (content == null)
            {
                throw new OKMRestException("No content stream given");
            }
            try
            {
                MemoryStream buffer = new MemoryStream();
                content.CopyTo(buffer);
                return buffer.ToArray();
            }
            catch (Exception ex)
            {
                throw new OKMRestException("Cannot read content: " + ex.Message, ex);
            }
        }

        // Plain text to PDF, one paragraph per line. UTF-8 (with or without BOM),
        // falling back to Latin-1 when the bytes are not valid UTF-8.
        private static byte[] textToPdf(byte[] bytes)
        {
            string text;
            try
            {
                text = new StreamReader(new MemoryStream(bytes), new UTF8Encoding(false, true), true).ReadToEnd();
            }
            catch (DecoderFallbackException)
            {
                text = Encoding.GetEncoding(28591).GetString(bytes);
            }
            using (MemoryStream output = new MemoryStream())
            {
                iTextSharp.text.Document pdf = new iTextSharp.text.Document(PageSize.A4);
                PdfWriter writer = PdfWriter.GetInstance(pdf, output);
                writer.CloseStream = false;
                pdf.Open();
                foreach (string line in text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
                {
                    pdf.Add(new Paragraph(line.Length == 0 ? " " : line));
                }
                pdf.Close();
                return output.ToArray();
            }
        }
    }

    public class PropertyService
    {
        private readonly LocalRepository repo;

        internal PropertyService(LocalRepository repo)
        {
            this.repo = repo;
        }

        public void setSigned(string uuid, bool signed)
        {
            repo.run(index =>
            {
                NodeIndex.Entry entry = index.resolve(uuid);
                if (entry.signed != signed)
                {
                    entry.signed = signed;
                    index.markChanged();
                }
            });
        }

        public bool isSigned(string uuid)
        {
            return repo.run(index => index.resolve(uuid).signed);
        }
    }
}
