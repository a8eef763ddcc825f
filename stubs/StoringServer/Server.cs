// Small working replacement of the warehouse server, which can't be had here. It serves the storing
// routes of the server protocol over HttpListener, on its data file kept in memory and loaded
// afresh at each start.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

using KTCommon.Json;
using KTCommon.v1;
using KTCommon.v1.Models.Storing;
using Newtonsoft.Json;

namespace StoringServer
{
    public class StoringData
    {
        public List<BucketSlot> Buckets { get; set; }

        public List<string> StorageSlots { get; set; }

        public List<StoredTask> Tasks { get; set; }
    }

    /// <summary>
    /// A task as the server keeps it: with its bucket, its customer slots and its lines.
    /// </summary>
    public class StoredTask : StoringTask
    {
        public BucketSlot Bucket { get; set; }

        public List<string> CustomerSlots { get; set; }

        public List<StoringOffering> Offerings { get; set; }
    }

    public class Server
    {
        private const int PageSize = 5;

        private readonly string prefix;

        private HttpListener listener;

        public Server(string prefix)
        {
            this.prefix = prefix;
        }

        public StoringData Data { get; private set; }

        public void Start()
        {
            string dataFile = Path.Combine(
                Path.GetDirectoryName(typeof(Server).Assembly.Location), "storing-data.json");
            this.Data = JsonConvert.DeserializeObject<StoringData>(File.ReadAllText(dataFile, Encoding.UTF8));
            this.listener = new HttpListener();
            this.listener.Prefixes.Add(this.prefix);
            this.listener.Start();
            Thread thread = new Thread(this.Listen);
            thread.IsBackground = true;
            thread.Start(this.listener);
        }

        public void Stop()
        {
            this.listener.Close();
        }

        private class Reply
        {
            public Reply(OperationResult result, string message, object data)
            {
                this.OperationResult = result;
                this.Message = message;
                this.Data = data;
            }

            public OperationResult OperationResult { get; private set; }

            public string Message { get; private set; }

            public object Data { get; private set; }
        }

        private class NotFoundException : Exception
        {
            public NotFoundException(string message)
                : base(message)
            {
            }
        }

        private void Listen(object state)
        {
            HttpListener httpListener = (HttpListener)state;
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = httpListener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                Reply reply;
                lock (this.Data)
                {
                    try
                    {
                        reply = this.Handle(context.Request);
                    }
                    catch (NotFoundException ex)
                    {
                        reply = new Reply(OperationResult.NotFound, ex.Message, null);
                    }
                    catch (Exception ex)
                    {
                        reply = new Reply(OperationResult.Error, ex.Message, null);
                    }
                }

                byte[] body = Encoding.UTF8.GetBytes(Converter.Serialize(reply));
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private Reply Handle(HttpListenerRequest request)
        {
            string[] parts = request.Url.AbsolutePath.Trim('/').Split('/');
            NameValueCollection query = request.QueryString;
            if (parts.Length == 1 && parts[0] == "Storing")
            {
                return this.HandOutTask(query["taskType"]);
            }
            if (parts.Length != 3 || parts[0] != "Storing")
            {
                throw new InvalidOperationException("Неизвестный запрос: " + request.Url.AbsolutePath);
            }
            StoredTask task = this.Data.Tasks.Find(t => t.ID == parts[1]);
            if (task == null)
            {
                throw new InvalidOperationException("Задание не найдено: " + parts[1]);
            }

            switch (parts[2])
            {
                case "bucket":
                    return this.AttachBucket(task, query["barcode"]);

                case "getOfferingsList":
                    int page = int.Parse(query["page"]);
                    return new Reply(OperationResult.Unknown, "", task.Offerings
                        .Skip((page - 1) * PageSize).Take(PageSize).Select(l => this.Hand(l, null)).ToList());

                case "offeringFromQueue":
                    return new Reply(OperationResult.Unknown, "",
                        this.Hand(task.Offerings.Find(l => Rest(l) > 0), null));

                case "getOfferingByID":
                    return new Reply(OperationResult.Unknown, "", this.Hand(Line(task, query["offeringID"]), null));

                case "addOfferingToBucketSlot":
                    this.AddToBucket(task, request);
                    return this.Filled(task, null);

                case "getOfferingWithAddToBucketSlot":
                    this.AddToBucket(task, request);
                    foreach (StoringOffering line in task.Offerings)
                    {
                        OfferingCode scanned = line.Barcodes.Find(c => c.Code == query["offeringBarcode"]);
                        if (scanned != null)
                        {
                            return this.Filled(task, this.Hand(line, scanned));
                        }
                    }
                    return this.Filled(task, null);

                case "GetCustomerSlotsByStoreTaskID":
                    return new Reply(OperationResult.Unknown, "", string.Join(", ", task.CustomerSlots));

                case "moveOfferingsToRegularSlot":
                    return this.MoveToSlot(task, query["regularSlot"]);
            }
            throw new InvalidOperationException("Неизвестный запрос: " + request.Url.AbsolutePath);
        }

        private Reply HandOutTask(string taskType)
        {
            StoredTask task = this.Data.Tasks.Find(t => t.Status != TaskStatus.stsCompleted &&
                (string.IsNullOrEmpty(taskType) || t.Type.ToString() == taskType));
            if (task == null)
            {
                throw new NotFoundException("Нет заданий");
            }
            task.Status = TaskStatus.stsInProgress;
            StoringTask handed = new StoringTask
            {
                ID = task.ID,
                Number = task.Number,
                AccountName = task.AccountName,
                Type = task.Type,
                Status = task.Status
            };
            return this.Filled(task, handed);
        }

        private Reply AttachBucket(StoredTask task, string barcode)
        {
            // The empty Guid asks for the bucket already on the task.
            if (barcode != Guid.Empty.ToString())
            {
                BucketSlot bucket = this.Data.Buckets.Find(b => b.Code == barcode);
                if (bucket == null)
                {
                    throw new NotFoundException("Корзина не найдена");
                }
                task.Bucket = bucket;
            }
            return new Reply(OperationResult.Unknown, "", task.Bucket);
        }

        private void AddToBucket(StoredTask task, HttpListenerRequest request)
        {
            string json;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                json = reader.ReadToEnd();
            }
            StoringOffering offering = JsonConvert.DeserializeObject<StoringOffering>(json);
            if (offering != null)
            {
                Line(task, offering.ID).OnBucketSlot += offering.Quantity;
            }
        }

        private Reply MoveToSlot(StoredTask task, string slot)
        {
            List<string> slots = task.Type == TaskType.stt_Storing ? this.Data.StorageSlots : task.CustomerSlots;
            if (!slots.Contains(slot))
            {
                throw new NotFoundException("Ячейка не найдена");
            }
            foreach (StoringOffering line in task.Offerings.Where(l => l.OnBucketSlot > 0))
            {
                line.OnRegularSlot += line.OnBucketSlot;
                line.OnBucketSlot = 0;
                if (line.StoredSlots == null)
                {
                    line.StoredSlots = new List<string>();
                }
                line.StoredSlots.Add(slot);
            }
            if (task.Offerings.All(l => l.OnRegularSlot >= l.InTask))
            {
                task.Status = TaskStatus.stsCompleted;
                task.Bucket = null;
                return new Reply(OperationResult.Complete, "Задание закрыто", null);
            }
            return new Reply(OperationResult.Unknown, "", null);
        }

        /// <summary>
        /// Terminate once the bucket holds all that is left of the task.
        /// </summary>
        private Reply Filled(StoredTask task, object data)
        {
            bool bucketHoldsRest = task.Offerings.Any(l => l.OnBucketSlot > 0) &&
                task.Offerings.All(l => Rest(l) <= 0);
            return new Reply(bucketHoldsRest ? OperationResult.Terminate : OperationResult.Unknown, "", data);
        }

        /// <summary>
        /// A copy of the line to hand out, its barcode the scanned one or else its first.
        /// </summary>
        private StoringOffering Hand(StoringOffering line, OfferingCode barcode)
        {
            if (line == null)
            {
                return null;
            }
            StoringOffering handed = JsonConvert.DeserializeObject<StoringOffering>(JsonConvert.SerializeObject(line));
            handed.Barcode = barcode ?? line.Barcodes.FirstOrDefault();
            return handed;
        }

        private static StoringOffering Line(StoredTask task, string id)
        {
            StoringOffering line = task.Offerings.Find(l => l.ID == id);
            if (line == null)
            {
                throw new NotFoundException("Продукт не найден");
            }
            return line;
        }

        private static double Rest(StoringOffering line)
        {
            return line.InTask - line.OnBucketSlot - line.OnRegularSlot;
        }
    }
}
