/*
 * Receives live metadata for one camera and turns detected objects into analytics events, in
 * stages joined by two concurrent queues. The metadata callback keeps only XML that contains
 * tt:VideoAnalytics and queues it. Each DoXmlParse call takes at most one document and reads the
 * frame time and the scale and translate values. For every tt:Object it transforms and stores the
 * bounding box; when the object carries an ImageRef, it packs the attributes into a 64-bit custom
 * tag and queues an AnalyticsEvent. Each DoEventSend call sends at most one queued event as a
 * new-event command. InitMetadataSource must run first, because events take their source from the
 * camera item it stores.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using CommonLibrary;
using VideoOS.Platform;
using VideoOS.Platform.Data;
using VideoOS.Platform.Download;
using VideoOS.Platform.Live;
using VideoOS.Platform.Messaging;
using VideoOS.Platform.Util;


namespace AICameraServiceWorker
{
    class AIObjectMetaWorker
    {
        /// <summary>
        /// Raw metadata XML, filled by OnLiveContentEvent and drained one document per DoXmlParse
        /// call; the concurrent queue lets the SDK callback and the parsing calls run on different
        /// threads.
        /// </summary>
        private ConcurrentQueue<string> _queueXml = new ConcurrentQueue<string>();
        /// <summary>
        /// Finished events, filled by MakeAnalyticsEvent and drained one per DoEventSend call.
        /// </summary>
        private ConcurrentQueue<AnalyticsEvent> _queueEvent = new ConcurrentQueue<AnalyticsEvent>();
        /// <summary>
        /// Recent boxes keyed by ObjectId and frame ticks. Entries older than 10 seconds behind the
        /// newest frame are pruned each time a box is added.
        /// </summary>
        List<ObjBoundingBox> lstObjBoundingBox = new List<ObjBoundingBox>();

        /// <summary>
        /// Camera item whose FQID and Name become the source of every event; it stays null until
        /// InitMetadataSource runs.
        /// </summary>
        Item _ItemCamera;
        Item _ItemMetadata;

        /// <summary>
        /// Null when InitMetadataSource failed; then no metadata arrives and neither queue is
        /// filled.
        /// </summary>
        MetadataLiveSource _metadataLiveSource;
        /// <summary>
        /// nRcv counts every non-null metadata message and nSend only those queued for parsing;
        /// both are public and updated with Interlocked.
        /// </summary>
        public int nRcv = 0;
        public int nSend = 0;


        /// <summary>
        /// Gates every Debug.WriteLine in this class.
        /// </summary>
        bool bDebugLog = true;

        //
        //====================================================================
        // 
        public void InitMetadataSource(Item itemCamera, Item itemMetadata)
        {
            _ItemCamera = itemCamera;
            _ItemMetadata = itemMetadata;
            // Construction, Init and the event subscriptions share one try, so any failure leaves
            // the source null and is only logged.
            try
            {
                _metadataLiveSource = new MetadataLiveSource(itemMetadata);
                // Live delivery is requested before Init is called, and the handlers are attached
                // only after Init returns.
                _metadataLiveSource.LiveModeStart = true;
                _metadataLiveSource.Init();

                _metadataLiveSource.LiveContentEvent += OnLiveContentEvent;
                _metadataLiveSource.LiveStatusEvent += OnLiveStatusEvent;  // e.g. recording or not
                _metadataLiveSource.ErrorEvent += OnErrorEvent; 
            }
            catch (Exception exp)
            {
                if (bDebugLog) Debug.WriteLine("@InitMetadataSource : " + exp.Message + ", StackTrace : " + exp.StackTrace);
                _metadataLiveSource = null;
            }
        }


        // Set up callback methods
        private void OnLiveContentEvent(MetadataLiveSource sender, MetadataLiveContent e)
        {
            // Only non-null content is decoded and counted; messages without content are dropped
            // silently.
            if (e.Content != null)
            {
                // Decode the MetaDataContent Byte array into a string using the specification of the camera
                // Which is in this case specified by the driver device (type string) by extension
                string contentString = e.Content.GetMetadataString();

                System.Threading.Interlocked.Increment(ref nRcv);

                //
                // 실제로 확인해보니 AI 가 아닌 것 전송 로그로 들어오는 것도 있는데 그건 "tt:VideoAnalytics" 가 없다.
                //
                if (contentString.Contains("tt:VideoAnalytics"))
                {
                    // Only documents with a tt:VideoAnalytics element are queued, which DoXmlParse
                    // relies on, since it reads tt:VideoAnalytics/tt:Frame without a null check.
                    _queueXml.Enqueue(contentString);
                    System.Threading.Interlocked.Increment(ref nSend);
                }
            }
        }

        private void OnLiveStatusEvent(object sender, LiveStatusEventArgs args)
        {
            if (args != null)
            {
                // ChangedStatusFlags is a bit set; each flag is tested separately, so one event
                // can log several states.
                MetadataLiveStatus metadataLiveStatus = (MetadataLiveStatus)args.ChangedStatusFlags;

                if ((metadataLiveStatus & MetadataLiveStatus.Start_OK) != 0)
                {
                    if (bDebugLog) Debug.WriteLine("Start_OK");
                }

                if ((metadataLiveStatus & MetadataLiveStatus.Stop_OK) != 0)
                {
                    if (bDebugLog) Debug.WriteLine("Stop_OK");
                }
                if ((metadataLiveStatus & MetadataLiveStatus.Failed_Disconnected) != 0)
                {
                    if (bDebugLog) Debug.WriteLine("Failed_Disconnected");
                }
            }
        }

        private void OnErrorEvent(MetadataLiveSource sender, Exception exception)
        {
            // Errors are only logged; nothing here restarts the source or clears the queues.
            if (exception is CommunicationMIPException)
            {
                if (bDebugLog) Debug.WriteLine("Failed_Disconnected");
            }
            else
            {
                if (bDebugLog) Debug.WriteLine("other exception");
            }
        }

        //
        //====================================================================
        //
        public void DoXmlParse()
        {
            string strXML = "";
            // Handles at most one queued document per call and returns at once when the queue is
            // empty.
            if (_queueXml.TryDequeue(out strXML))
            {
                //
                //====================================================================
                // Load xml
                //====================================================================
                //
                XmlDocument doc = new XmlDocument();
                // Malformed XML, a missing element or attribute, or an unparsable number throws
                // out of this method; by then the document has already left the queue and is not
                // retried.
                doc.LoadXml(strXML);

                XmlNode root = doc.DocumentElement;


                XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                // Every root attribute is registered as a prefix under its local name, so xmlns:tt
                // becomes prefix tt; the tt, bd and fc prefixes used in the queries below resolve
                // only when the root declares them.
                foreach (XmlAttribute nsAttr in root.Attributes)
                {
                    nsmgr.AddNamespace(nsAttr.LocalName, nsAttr.Value);
                }

				//
				//VideoAnalytics
				//
				XmlNode videoAnalyticsNode = root.SelectSingleNode("//tt:VideoAnalytics/tt:Frame", nsmgr);
                //
                DateTime dateTimeFrame = DateTime.Parse(videoAnalyticsNode.Attributes["UtcTime"].Value);
                // A UtcTime with a Z or an offset is parsed into local time, so converting it back
                // gives UTC ticks, on the same scale as the ImageRef times that parseXmlObj
                // compares against stored boxes.
                DateTime xmlTimeUtc = dateTimeFrame.ToUniversalTime();



                //
                //Translate
                //
                XmlNode transNode = videoAnalyticsNode.SelectSingleNode("//tt:Transformation/tt:Translate", nsmgr);
                // The leading // searches the whole document, so the first Transformation in
                // document order is used, not necessarily one inside this frame.
                string strTransX = transNode.Attributes["x"].Value;
                string strTransY = transNode.Attributes["y"].Value;
                //
                double fTransX = Double.Parse(strTransX);
                double fTransY = Double.Parse(strTransY);

                //
                //Scale
                //
                XmlNode scaleNode = videoAnalyticsNode.SelectSingleNode("//tt:Transformation/tt:Scale", nsmgr);
                // Uses the same whole-document search as Translate.
                string strScaleX = scaleNode.Attributes["x"].Value;
                string strScaleY = scaleNode.Attributes["y"].Value;
                //
                double fScaleX = Double.Parse(strScaleX);
                double fScaleY = Double.Parse(strScaleY);

                //
                //Object
                //
                XmlNodeList objNodeList = videoAnalyticsNode.SelectNodes("tt:Object", nsmgr);
                // Each object in the frame is handled in turn with the same transformation, frame
                // time and full XML text.
                foreach (XmlNode objNode in objNodeList)
                {
                    parseXmlObj(objNode, fTransX, fTransY, fScaleX, fScaleY, strXML, xmlTimeUtc, nsmgr);
                }
            }
        }
        //
        private void parseXmlObj(XmlNode objNode, double fTransX, double fTransY, double fScaleX, double fScaleY, string meta, DateTime xmlTimeUtc, XmlNamespaceManager nsmgr)
        {
            //
            //objId
            //
            ObjBoundingBox objBoundingBox = new ObjBoundingBox();
            // Converts one tt:Object: it always stores the transformed box, and only when the
            // object carries an ImageRef does it build the custom tag, the event time and the
            // event. ObjectId must parse as Int64, and the box takes the frame's UTC ticks, which
            // later prune and match stored boxes.
            string objIdAttr = objNode.Attributes["ObjectId"].Value;
            objBoundingBox.ObjectId = Int64.Parse(objIdAttr);
            objBoundingBox.Ticks = xmlTimeUtc.Ticks;
            //
            //BoundingBox
            //
            XmlNode bBoxNode = objNode.SelectSingleNode("tt:Appearance/tt:Shape/tt:BoundingBox", nsmgr);
            // All four edges are required; a missing attribute throws a NullReferenceException.
            string leftAttr = bBoxNode.Attributes["left"].Value;
            objBoundingBox.left = Double.Parse(leftAttr);
            string topAttr = bBoxNode.Attributes["top"].Value;
            objBoundingBox.top = Double.Parse(topAttr);
            string rightAttr = bBoxNode.Attributes["right"].Value;
            objBoundingBox.right = Double.Parse(rightAttr);
            string bottomAttr = bBoxNode.Attributes["bottom"].Value;
            objBoundingBox.bottom = Double.Parse(bottomAttr);
            //
            //
            //
            objBoundingBox.left *= fScaleX;
            objBoundingBox.top *= fScaleY;
            objBoundingBox.right *= fScaleX;
            objBoundingBox.bottom *= fScaleY;
            //
            //
            //
            objBoundingBox.left += fTransX;
            objBoundingBox.top += fTransY;
            objBoundingBox.right += fTransX;
            objBoundingBox.bottom += fTransY;
            //
            //
            //
            objBoundingBox.left /= 2;
            objBoundingBox.top /= 2;
            objBoundingBox.right /= 2;
            objBoundingBox.bottom /= 2;
            //
            //
            //
            objBoundingBox.left += 0.5;
            objBoundingBox.top += 0.5;
            objBoundingBox.right += 0.5;
            objBoundingBox.bottom += 0.5;
            //
            lstObjBoundingBox.Add(objBoundingBox);
            // For example, a frame at 12.000 s keeps boxes from 2.000 s onward. The new box is
            // added before the ImageRef check, so an object without an ImageRef still stays
            // available for later frames.
            long expireTicks = xmlTimeUtc.AddSeconds(-10).Ticks;
            lstObjBoundingBox.RemoveAll(x => x.Ticks < expireTicks);


            //
            //ImageRef
            //
            XmlNode imgRefNode = objNode.SelectSingleNode("tt:Appearance/tt:ImageRef", nsmgr);
            // Objects without an ImageRef end here with no event, and their box stays in the list.
            if (imgRefNode == null)
            {
                return;
            }

            //
            //Type ( Human, Vehicle ), Face, LicensePlate
            //
            string type = objNode.SelectSingleNode("tt:Appearance/tt:Class/tt:Type", nsmgr).InnerText;
            // The camera's Human type is reported as Person, both as the event type and when
            // choosing the tag encoder.
            if (type == "Human")
            {
                type = "Person";
            }

            //
            //CustomTag
            //
            ulong customTag = 0;
            // Types other than the four handled below keep a custom tag of 0.
            XmlNode appearanceNode = objNode.SelectSingleNode("tt:Appearance", nsmgr);
            if (type == "Person")
            {
                customTag = parseXmlObjPersonInfo(appearanceNode, nsmgr);
            }
            else if (type == "Vehicle")
            {
                customTag = parseXmlObjVehicleInfo(appearanceNode, nsmgr);
            }
            else if (type == "Face")
            {
                customTag = parseXmlObjFaceInfo(appearanceNode, nsmgr);
            }
            else if (type == "LicensePlate")
            {
                customTag = parseXmlObjLicensePlateInfo(appearanceNode, nsmgr);
            }

            //
            //Time
            //
            DateTime dateTimeNow = DateTime.Now;
            // Now is read once and feeds the event time; the ImageRef text gives a UTC time that
            // is compared below with stored box ticks.
            DateTime dateTimeImgRefUtc = GetUtcDateTime(imgRefNode.InnerText);
            DateTime eventLocalTime = GetEventLocalTime(dateTimeNow, xmlTimeUtc, dateTimeImgRefUtc);
            //
            if (bDebugLog) Debug.WriteLine("           @parseXmlObj Start - TimeUtc : " + xmlTimeUtc.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            if (bDebugLog) Debug.WriteLine("                              ImageRef of dateTimeImgRef : " + dateTimeImgRefUtc.ToString("yyyy-MM-dd HH:mm:ss.fff"));

            // 
            long imgRefUtcTick = dateTimeImgRefUtc.Ticks;
            // The loop below only logs stored boxes of this object whose frame time equals the
            // ImageRef time; the event itself always uses the current box.
            long objId = objBoundingBox.ObjectId;
            
            foreach (ObjBoundingBox oldBBox in lstObjBoundingBox.Where(boundingBox => boundingBox.ObjectId == objId && boundingBox.Ticks == imgRefUtcTick))
            {
                if (bDebugLog)
                {
                    Debug.WriteLine("- old BBox : " + oldBBox.Ticks + ", (" + oldBBox.left + ", " + oldBBox.top + ", " + oldBBox.right + ", " + oldBBox.bottom + ")");
                    Debug.WriteLine("  new BBox  : " + objBoundingBox.Ticks + ", (" + objBoundingBox.left + ", " + objBoundingBox.top + ", " + objBoundingBox.right + ", " + objBoundingBox.bottom + ")");
                }
            }

			// Once the object produces an event, all its stored boxes are dropped, including the
			// one just added, so the list holds only boxes added since that object's last event.
			lstObjBoundingBox.RemoveAll(x => x.ObjectId == objId);

			if (bDebugLog) Debug.WriteLine("  BBox Count : " + lstObjBoundingBox.Count + ", imgRefUtcTick : " + imgRefUtcTick);

            //
            //BoundingBox Rectangle
            //
            AnalyticsObject rect = GetRectangle(type, objBoundingBox);

            //
            //Event
            //
            MakeAnalyticsEvent(type, customTag, eventLocalTime, dateTimeNow, rect, meta);
        }
        /// <summary>
        /// Shifts the server clock by the offset between the ImageRef time and the frame time,
        /// instead of converting either to local time. For example, a frame at 10:00:05 UTC with an
        /// ImageRef at 10:00:03 UTC gives -2 s, so the event is stamped two seconds before now.
        /// </summary>
        private DateTime GetEventLocalTime(DateTime datetimeNow, DateTime xmlTimeUtc, DateTime dateTimeImgRefUtc)
        {
            //
            // 이벤트 현재 시간이 서버 현재 시간보다 이전인 경우가 있어서 UTC 의 differTick 를 더해서
            // 날짜 차를 이벤트 현재시간에 적용해준다.
            // 현지시간으로 변경한게 아니라 현재 시간의 + -  차를 맞추어서 이벤트 시작 시간 & 종료 시간으로 만들어 주었다.
            //
            long differTick = dateTimeImgRefUtc.Ticks - xmlTimeUtc.Ticks;

            DateTime eventLocalTime = datetimeNow.AddTicks(differTick);

            return eventLocalTime;
        }
        /// <summary>
        /// Takes the third '_'-separated part of the ImageRef text, strips every non-digit and
        /// reads the rest as milliseconds since the Unix epoch in UTC; for example, "a_b_123.jpg"
        /// gives 123 ms after the epoch. Fewer than three parts throws IndexOutOfRangeException,
        /// and a part with no digits throws FormatException.
        /// </summary>
        private DateTime GetUtcDateTime(string strImgRef)
        {
            string[] timeSplit = strImgRef.Split('_');
            string timestampStr = timeSplit[2];
            timestampStr = System.Text.RegularExpressions.Regex.Replace(timestampStr, @"\D", "");
            long tsUTC = Int64.Parse(timestampStr);
            DateTime dtStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            DateTime dtImgRefUTC = dtStart.AddMilliseconds(tsUTC);

            return dtImgRefUTC;
        }


        /// <summary>
        /// Fills a person_v1 from the Appearance node: likelihood times 10, truncated, then each
        /// attribute whose element is present; absent elements leave their field at 0. For example,
        /// a Likelihood of "0.87" becomes 8.
        /// </summary>
        private ulong parseXmlObjPersonInfo(XmlNode objNode, XmlNamespaceManager nsmgr)
        {
            person_v1 person = new person_v1();
            
            string likelihoodStr = objNode.SelectSingleNode("tt:Class/tt:Type", nsmgr).Attributes["Likelihood"].Value;
            person.Likelihood = (ulong)(float.Parse(likelihoodStr) * 10);

            XmlNode genderNode = objNode.SelectSingleNode("bd:HumanBody/bd:Gender", nsmgr);
            if (genderNode != null)
            {
                string strGender = genderNode.InnerText;
                if (bDebugLog) Debug.WriteLine("--parseXmlObjPersonInfo genderNode : " + strGender);
                person.Gender = person.GetGenderIdx(strGender);
            }
            XmlNode headNode = objNode.SelectSingleNode("bd:HumanBody/bd:Clothing/bd:Hat/bd:Wear", nsmgr);
            if (headNode != null)
            {
                string strHeadWear = headNode.InnerText;
                if (bDebugLog) Debug.WriteLine("--parseXmlObjPersonInfo headNode : " + strHeadWear);
                // Any text other than True, including False, is stored as 2.
                if (strHeadWear == "True")
                {
                    person.Hat = 1;
                }
                else
                {
                    person.Hat = 2;
                }
            }
            XmlNode bagNode = objNode.SelectSingleNode("bd:HumanBody/bd:Belonging/bd:Bag/bd:Category", nsmgr);
            if (bagNode != null)
            {
                string strBag = bagNode.InnerText;
                if (bDebugLog) Debug.WriteLine("--parseXmlObjPersonInfo bagNode : " + strBag);
                // Any bag category is stored as 1, whatever its text.
                person.Bag = 1;
            }
            XmlNode colorUpNode = objNode.SelectSingleNode("bd:HumanBody/bd:Clothing/bd:Tops/tt:Color", nsmgr);
            if (colorUpNode != null)
            {
                int nIdx = 0;
                XmlNodeList colorClusterNodes = colorUpNode.SelectNodes("tt:ColorCluster", nsmgr);
                foreach (XmlNode colorClusterNode in colorClusterNodes)
                {
                    string strColor = colorClusterNode.SelectSingleNode("tt:ColorString", nsmgr).InnerText;
                    if (bDebugLog) Debug.WriteLine("--parseXmlObjPersonInfo colorUpNode : " + strColor);

                    // The first colour cluster fills UpColor1 and each later one overwrites
                    // UpColor2, so with three clusters UpColor2 holds the third.
                    if (nIdx == 0)
                    {
                        person.UpColor1 = person.GetColorIdx(strColor);
                        nIdx++;
                    }
                    else
                    {
                        person.UpColor2 = person.GetColorIdx(strColor);
                    }
                }
            }
            XmlNode lengthUpNode = objNode.SelectSingleNode("bd:HumanBody/bd:Clothing/bd:Tops/bd:Length", nsmgr);
            if (lengthUpNode != null)
            {
                string strLength = lengthUpNode.InnerText;
                if (bDebugLog) Debug.WriteLine("--parseXmlObjPersonInfo lengthUpNode : " + strLength);
                person.UpLen = person.GetLengthIdx(strLength);
            }
            XmlNode colorDownNode = objNode.SelectSingleNode("bd:HumanBody/bd:Clothing/bd:Bottoms/tt:Color", nsmgr);
            if (colorDownNode != null)
            {
                int nIdx = 0;
                XmlNodeList colorClusterNodes = colorDownNode.SelectNodes("tt:ColorCluster", nsmgr);
                foreach (XmlNode colorClusterNode in colorClusterNodes)
                {
                    string strColor = colorClusterNode.SelectSingleNode("tt:ColorString", nsmgr).InnerText;
                    if (bDebugLog) Debug.WriteLine("--parseXmlObjPersonInfo colorDownNode : " + strColor);

                    // Same rule as for the tops: the first cluster goes to LowColor1 and the last
                    // later one to LowColor2.
                    if (nIdx == 0)
                    {
                        person.LowColor1 = person.GetColorIdx(strColor);
                        nIdx++;
                    }
                    else
                    {
                        person.LowColor2 = person.GetColorIdx(strColor);
                    }
                }
            }
            XmlNode lengthDownNode = objNode.SelectSingleNode("bd:HumanBody/bd:Clothing/bd:Bottoms/bd:Length", nsmgr);
            if (lengthDownNode != null)
            {
                string strLength = lengthDownNode.InnerText;
                if (bDebugLog) Debug.WriteLine("--parseXmlObjPersonInfo lengthDownNode : " + strLength);
                person.LowLen = person.GetLengthIdx(strLength);
            }

            return person.GetUInt64();
        }

        /// <summary>
        /// Packs the likelihood, the vehicle type and one colour into a vehicle_v1 tag; absent
        /// elements leave their field at 0.
        /// </summary>
        private ulong parseXmlObjVehicleInfo(XmlNode objNode, XmlNamespaceManager nsmgr)
        {
			vehicle_v1 vehicle = new vehicle_v1();
			string likelihoodStr = objNode.SelectSingleNode("tt:Class/tt:Type", nsmgr).Attributes["Likelihood"].Value;
			vehicle.Likelihood = (ulong)(float.Parse(likelihoodStr) * 10);

			XmlNode vTypeNode = objNode.SelectSingleNode("tt:VehicleInfo/tt:Type", nsmgr);
			if (vTypeNode != null)
			{
				string strvType = vTypeNode.InnerText;
				if (bDebugLog) Debug.WriteLine("--parseXmlObj--VehicleInfo : " + strvType);
				vehicle.Type = vehicle.GetVehicleTypeIdx(strvType);
			}
			// SelectSingleNode returns the first ColorString in document order, so only the first
			// cluster's colour is packed.
			XmlNode vColor1Node = objNode.SelectSingleNode("tt:VehicleInfo/tt:Color/tt:ColorCluster/tt:ColorString", nsmgr);
			if (vColor1Node != null)
			{
				string strColor = vColor1Node.InnerText;
				if (bDebugLog) Debug.WriteLine("--parseXmlObj--VehicleInfo : " + strColor);
				vehicle.Color1 = vehicle.GetColorIdx(strColor);
			}

			return vehicle.GetUInt64();
        }

		/// <summary>
		/// Packs the likelihood, gender, age type, glasses and hat into a face_v1 tag; for glasses
		/// and hat, True is stored as 1 and any other text as 2.
		/// </summary>
		private ulong parseXmlObjFaceInfo(XmlNode objNode, XmlNamespaceManager nsmgr)
        {
			face_v1 face = new face_v1();

			string likelihoodStr = objNode.SelectSingleNode("tt:Class/tt:Type", nsmgr).Attributes["Likelihood"].Value;
			face.Likelihood = (ulong)(float.Parse(likelihoodStr) * 10);

			XmlNode genderNode = objNode.SelectSingleNode("fc:HumanFace/fc:Gender", nsmgr);
			if (genderNode != null)
			{
				string genderStr = genderNode.InnerText;
				if (bDebugLog) Debug.WriteLine("--parseXmlObjFaceInfo fc:Gender : " + genderStr);
				face.Gender = face.GetGenderIdx(genderStr);
			}
			XmlNode ageNode = objNode.SelectSingleNode("fc:HumanFace/fc:AgeType", nsmgr);
			if (ageNode != null)
			{
				string ageStr = ageNode.InnerText;
				if (bDebugLog) Debug.WriteLine("--parseXmlObjFaceInfo AgeType : " + ageStr);
				face.Age = face.GetAgeIdx(ageStr);
			}
			XmlNode glassNode = objNode.SelectSingleNode("fc:HumanFace/fc:Accessory/fc:Opticals/fc:Wear", nsmgr);
			if (glassNode != null)
			{
				string glassStr = glassNode.InnerText;
				if (bDebugLog) Debug.WriteLine("--parseXmlObjFaceInfo fc:Optical : " + glassStr);
				if (glassStr == "True")
				{
					face.Glass = 1;
				}
				else
				{
					face.Glass = 2;
				}
			}
			XmlNode hatNode = objNode.SelectSingleNode("fc:HumanFace/fc:Accessory/fc:Hat/fc:Wear", nsmgr);
			if (hatNode != null)
			{
				string hatStr = hatNode.InnerText;
				if (bDebugLog) Debug.WriteLine("--parseXmlObjFaceInfo fc:Hat : " + hatStr);
				if (hatStr == "True")
				{
					face.Hat = 1;
				}
				else
				{
					face.Hat = 2;
				}
			}

			return face.GetUInt64();
        }

        /// <summary>
        /// Packs only the likelihood; no other plate element is read here.
        /// </summary>
        private ulong parseXmlObjLicensePlateInfo(XmlNode objNode, XmlNamespaceManager nsmgr)
        {
			licenseplate_v1 licenseplate = new licenseplate_v1();

			string likelihoodStr = objNode.SelectSingleNode("tt:Class/tt:Type", nsmgr).Attributes["Likelihood"].Value;
			licenseplate.Likelihood = (ulong)(float.Parse(likelihoodStr) * 10);
			if (bDebugLog) Debug.WriteLine("--parseXmlObjLicensePlateInfo Likelihood : " + likelihoodStr);

			return licenseplate.GetUInt64();
        }
        /// <summary>
        /// Builds one event from the camera item, the packed tag and the box, and queues it for
        /// DoEventSend; the raw XML goes into Description.
        /// </summary>
        private void MakeAnalyticsEvent(string type, ulong customTag, DateTime datetimeLocal, DateTime datetimeEnd, AnalyticsObject rect, string meta)
        {
            EventSource eventSource = new EventSource();
            eventSource.FQID = _ItemCamera.FQID;
            eventSource.Name = _ItemCamera.Name;

            EventHeader eventHeader = new EventHeader();
            eventHeader.ID = Guid.NewGuid();
            eventHeader.Type = type;
            // The timestamp is the shifted server time from GetEventLocalTime.
            eventHeader.Timestamp = datetimeLocal;
            eventHeader.Message = "AI Camera Analytics Event";
            eventHeader.Source = eventSource;
            // GetUInt64 always sets the top nibble, so the value is at least 2^60 and its hex
            // string always has exactly 16 digits.
            eventHeader.CustomTag = customTag.ToString("X"); // format is 16-digit Hex

            AnalyticsEvent analyticsEvent = new AnalyticsEvent();
            analyticsEvent.EventHeader = eventHeader;
            analyticsEvent.Location = "Event location";
            analyticsEvent.Description = meta;
            analyticsEvent.Vendor = new Vendor();
            analyticsEvent.Vendor.Name = "Elmebex";
            analyticsEvent.ObjectList = new AnalyticsObjectList();
            analyticsEvent.ObjectList.Add(rect);


            _queueEvent.Enqueue(analyticsEvent);
        }
        /// <summary>
        /// Wraps the box in an alarm-triggering object named by the type, with a fixed confidence
        /// of 0.9 and a yellow outline (A, R and G 255, B 0).
        /// </summary>
        private AnalyticsObject GetRectangle(string type, ObjBoundingBox newBox)
        {
            AnalyticsObject retRect = new AnalyticsObject();
            retRect.Name = type;
            retRect.AlarmTrigger = true;
            retRect.Value = type;
            retRect.Confidence = 0.9;

            retRect.Description = type;

            TPolygon polygon = new TPolygon();
            retRect.Polygon = polygon;

            //
            // set color
            //
            TColor color = new TColor();
            color.A = 255;
            color.R = 255;
            color.G = 255;
            color.B = 0;
            polygon.Color = color;

            //
            // set boundingbox
            //
            PointList pointList = new PointList();

            // Five points trace the rectangle top-left, top-right, bottom-right, bottom-left and
            // back to top-left, which closes the polygon.
            TPoint pt1 = new TPoint();
            pt1.X = newBox.left;
            pt1.Y = newBox.top;
            pointList.Add(pt1);

            TPoint pt2 = new TPoint();
            pt2.X = newBox.right;
            pt2.Y = newBox.top;
            pointList.Add(pt2);

            TPoint pt3 = new TPoint();
            pt3.X = newBox.right;
            pt3.Y = newBox.bottom;
            pointList.Add(pt3);

            TPoint pt4 = new TPoint();
            pt4.X = newBox.left;
            pt4.Y = newBox.bottom;
            pointList.Add(pt4);

            TPoint pt5 = new TPoint();
            pt5.X = newBox.left;
            pt5.Y = newBox.top;
            pointList.Add(pt5);

            polygon.PointList = pointList;

            return retRect;
        }


        // 큐에 저장된 이벤트를 전송하는 역할
        public void DoEventSend()
        {
            AnalyticsEvent analyticsEvent = null;
            // Sends at most one event per call; nothing is sent when the queue is empty.
            if (_queueEvent.TryDequeue(out analyticsEvent))
            {
                Message newMessage = new Message(MessageId.Server.NewEventCommand) { Data = analyticsEvent };
                EnvironmentManager.Instance.SendMessage(newMessage);              
            }
        }
    }

    /// <summary>
    /// One transformed object box; Ticks is the UTC frame time used to prune and match stored
    /// boxes.
    /// </summary>
    public class ObjBoundingBox 
    {
        public Int64 ObjectId { get; set; }
        public Int64 Ticks { get; set; }
        public Double left { get; set; }
        public Double top { get; set; }
        public Double right { get; set; }
        public Double bottom { get; set; }
    }
}
