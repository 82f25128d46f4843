/*
 * Routes every incoming room message to its handler and grades the local connection's health from
 * measured traffic. It also sends health reports, single metrics and this device's codec
 * capabilities to the server. OnNetworkMessage is the entry point for incoming messages: it counts
 * the received bytes, then hands audio and video payloads straight to their handlers and switches
 * on the opcode for the rest, but only while a stream object exists. Codec choice happens in two
 * steps. SendCodecInfo announces what this device can encode and decode, and the codec info list
 * that arrives later is reduced to one encoder, which is stored in _bestCodec and read through
 * getBestCompatibleEncoder. Remote device control handlers drop any message not addressed to this
 * room and this user before calling vclientApi.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using static Base.Util;
using Base.Metrics;
using Vclient.Messages;
using System.IO;


namespace Vclient
{
    public partial class RoomClient : IMessageReceiver, IDisposable
    {
        /// <summary>
        /// Grades health for one measurement interval. A nonzero video frame count decides the
        /// grade on its own. Otherwise the grade comes from the stream error rate and latency, or
        /// from ping time when too few stream operations were seen. It is then forced to Bad if any
        /// connection was lost, and it falls back to aPreviousHealth if it is still Unknown. The
        /// comparisons below treat a larger enum value as better health, and Unknown as smaller
        /// than every known grade.
        /// </summary>
        private RoomUserHealth Health(RoomCountedInterval aMeasurements, int aVideoFrames, int aIntervalSeconds, RoomUserHealth aPreviousHealth)
        {
            RoomUserHealth health = RoomUserHealth.Unknown;

            if (aVideoFrames > 0)
            {
                // Integer division truncates the rate. For example, 55 frames over a 5 second
                // interval gives 11 fps, which falls in the Ok band (10 to 11), while 49 frames
                // gives 9 fps, which is Poor.
                int videoFps = (aVideoFrames / aIntervalSeconds);
                if (videoFps < 5)
                {
                    health = RoomUserHealth.Bad;
                }
                else if (videoFps < 10)
                {
                    health = RoomUserHealth.Poor;
                }
                else if (videoFps < 12)
                {
                    health = RoomUserHealth.Ok;
                }
                else if (videoFps < 20)
                {
                    health = RoomUserHealth.Good;
                }
                else {
                    health = RoomUserHealth.Excellent;
                }
                // This early return skips the lost-connection downgrade and the fallback to the
                // previous health, so any received video frame makes the frame rate the whole
                // answer.
                return health;
            }

            int numTcpSuccess = aMeasurements.StreamMeasurements.Tcp.Successes;
            int numUdpSuccess = aMeasurements.StreamMeasurements.Udp.Successes;
            int numTotal = 0;
            // Stays -1 unless the chosen transport had more than ten operations. In that case it
            // is never read, because the metric branch below tests the same count.
            int errorPercentage = -1;

            int avgInterval;

            // The transport with more successes is the one graded. A tie, including zero successes
            // on both, goes to UDP.
            if (numTcpSuccess > numUdpSuccess)
            {
                int numTcpErrors = aMeasurements.StreamMeasurements.Tcp.Errors;
                numTotal = numTcpSuccess + numTcpErrors;

                // The error rate is trusted only after more than ten operations, successes plus
                // errors. With ten or fewer, the rate is never used.
                if (numTotal > 10)
                {
                    errorPercentage = aMeasurements.StreamMeasurements.Tcp.ErrorPercentage;
                }

                // Always taken from the chosen transport. When the count is too small, it is later
                // either overwritten by the ping average or left unused.
                avgInterval = aMeasurements.StreamMeasurements.Tcp.AvgTime;
            }
            else
            {
                int numUdpErrors = aMeasurements.StreamMeasurements.Udp.Errors;
                numTotal = numUdpSuccess + numUdpErrors;

                if (numTotal > 10)
                {
                    errorPercentage = aMeasurements.StreamMeasurements.Udp.ErrorPercentage;
                }

                avgInterval = aMeasurements.StreamMeasurements.Udp.AvgTime;
            }

            RoomUserHealth streamHealth = RoomUserHealth.Unknown;
            RoomUserHealth latencyHealth = RoomUserHealth.Unknown;

            // Example: 40 TCP successes and 2 errors give a total of 42. With an error percentage
            // of 4 and an average time of 450, the stream grade is Good and the latency grade is
            // Ok.
            if (numTotal > 10)
            {
                // If we have some stream operations, then we can calculate health
                // based on metrics.
                if (errorPercentage < 3)
                {
                    streamHealth = RoomUserHealth.Excellent;
                }
                else if (errorPercentage < 5)
                {
                    streamHealth = RoomUserHealth.Good;
                }
                else if (errorPercentage < 7)
                {
                    streamHealth = RoomUserHealth.Ok;
                }
                else if (errorPercentage < 10)
                {
                    streamHealth = RoomUserHealth.Poor;
                }
                else
                {
                    streamHealth = RoomUserHealth.Bad;
                }

                // Latency bands for stream operations: under 300 is Excellent, under 400 Good,
                // under 600 Ok, under 8000 Poor, and anything else Bad.
                if (avgInterval < 300)
                {
                    latencyHealth = RoomUserHealth.Excellent;
                }
                else if (avgInterval < 400)
                {
                    latencyHealth = RoomUserHealth.Good;
                }
                else if (avgInterval < 600)
                {
                    latencyHealth = RoomUserHealth.Ok;
                }
                else if (avgInterval < 8000)
                {
                    latencyHealth = RoomUserHealth.Poor;
                }
                else
                {
                    latencyHealth = RoomUserHealth.Bad;
                }
            }
            else if (aMeasurements.Pings.Successes > 0)
            {
                // If we do not have enough stream operations, but we do
                // have ping operations, then we can calculate health
                // based on ping (Note: previous behavior)
                avgInterval = aMeasurements.Pings.Avg;
                // The ping bands are tighter at the low end than the stream bands: under 100 is
                // Excellent, under 300 Good, under 500 Ok, under 8000 Poor, and anything else Bad.
                // In this branch streamHealth stays Unknown, so latency alone decides the grade.
                if (avgInterval < 100)
                {
                    latencyHealth = RoomUserHealth.Excellent;
                }
                else if (avgInterval < 300)
                {
                    latencyHealth = RoomUserHealth.Good;
                }
                else if (avgInterval < 500)
                {
                    latencyHealth = RoomUserHealth.Ok;
                }
                else if (avgInterval < 8000)
                {
                    latencyHealth = RoomUserHealth.Poor;
                }
                else
                {
                    latencyHealth = RoomUserHealth.Bad;
                }
            }

            // Picking out out the lowest, but ignoring Unknown to get to
            // the health value
            if (streamHealth > RoomUserHealth.Unknown)
            {
                // health is still Unknown at this point, so any known stream grade is taken as it
                // is.
                health = streamHealth;
            }

            // The latency grade replaces the current grade only when it is worse, or when no
            // stream grade exists. The result is therefore the lower of the two known grades; in
            // the example above, Good and Ok combine to Ok.
            if (latencyHealth > RoomUserHealth.Unknown && 
                (latencyHealth < health || health == RoomUserHealth.Unknown))
            {
                health = latencyHealth;
            }

            // Any lost connection in the interval caps a known result at Bad, whatever the metrics
            // said. An Unknown result is left untouched here, because Unknown is not above Bad.
            if (health > RoomUserHealth.Bad && aMeasurements.LostConnections > 0)
            {
                health = RoomUserHealth.Bad;
            }

            if (health == RoomUserHealth.Unknown)
            {
                // With neither enough stream operations nor a successful ping, the previous
                // interval's grade is carried forward instead of reporting Unknown.
                health = aPreviousHealth;
            }

            return health;
        }

        /// <summary>
        /// Builds and sends one health report. The layout is an op-type byte, the grade as a byte,
        /// the current Environment.TickCount widened to UInt64, a UInt16 metric count, and then
        /// each metric in list order. The count is written before the loop, so the list must not
        /// change while the message is built.
        /// </summary>
        private void SendHealth(RoomUserHealth aHealth, IList<MetricValue> aMetrics)
        {
            ObjectMsg msg = new ObjectMsg(NetworkConstants.OP_ROOM_USER_HEALTH);
            msg.SendByte((byte)RoomUserHealthOpType.HealthReport);
            msg.SendByte((byte)aHealth);
            // Rcv_OP_ROOM_USER_HEALTH_RESPONSE reads a timestamp back and subtracts it from the
            // current TickCount to time a round trip. This stamp therefore has to stay on the same
            // millisecond tick clock.
            msg.SendUInt64((UInt64)System.Environment.TickCount);
            msg.SendUInt16((UInt16)aMetrics.Count);
            foreach (MetricValue metric in aMetrics)
            {
                metric.Send(msg);
            }

            SendNetworkMessage(msg);
        }

        /// <summary>
        /// Sends exactly one metric followed by exactly one tag. Each UInt16 of 1 is the element
        /// count written ahead of the list it introduces.
        /// </summary>
        private void SendMetric(MetricValue aMetric)
        {
            ObjectMsg msg = new ObjectMsg(NetworkConstants.OP_METRICVALUE);
            msg.SendUInt16(1);

            aMetric.Send(msg);

            // The tag value is the client type of this user's record, turned into text with
            // ToString.
            MetricTag tag = new MetricTag(TagName.ClientType, m_userRecord.clientType.ToString());
            msg.SendUInt16(1);
            tag.Send(msg);

            SendNetworkMessage(msg);
        }

        /// <summary>
        /// Reads the response code byte and discards it, then reads the echoed timestamp. A round
        /// trip is recorded only when the stamp is positive and earlier than the current tick
        /// count. A zero stamp, a negative one, or one not below the current tick count is ignored.
        /// </summary>
        private void Rcv_OP_ROOM_USER_HEALTH_RESPONSE(ObjectMsg aResponse)
        {
            int pingSentAt = System.Environment.TickCount;
            aResponse.ReadByte(); // response code
            // The 64-bit value is narrowed to int so it can be compared with TickCount, which is
            // an int.
            int pingTime = (int)aResponse.ReadInt64();  // ping sent at

            if (pingTime > 0 && pingTime < pingSentAt)
            {
                m_instrumentation.ReceivedPingResponse(pingSentAt - pingTime);
            }
        }

        private void Rcv_OP_CONTENT_SIZE_CHANGED(ObjectMsg msg)
        {
            // The size arrives as 64 bits and is narrowed to int before it is handed to the cache.
            int size = (int)msg.ReadInt64();
            cache.setContentSize(size);
        }
        // Incoming stuff
        public void OnNetworkMessage(ObjectMsg msg)
        {
            // Every message counts toward received bytes, including one that is not dispatched any
            // further.
            m_instrumentation.ReceivedBytes(msg.MessageLength);
            // Without a stream object nothing below runs, so every opcode, control and chat
            // messages included, is dropped without a log entry after being counted.
            if (m_stream != null)
            {
                // we only create a stream if we're sending or receiving video/audio
                if (msg.OpCode == NetworkConstants.OP_AUDIO)
                {
                    // Audio, video and stream-frame messages are checked before the switch and
                    // return early. Each also adds its length to the matching audio or video byte
                    // counter.
                    m_instrumentation.ReceivedAudioBytes(msg.MessageLength);
                    Rcv_OP_AUDIO(msg);
                    return;
                }
                else if (msg.OpCode == NetworkConstants.OP_VIDEO_STREAM || msg.OpCode == NetworkConstants.OP_VIDEO_KEYFRAME)
                {
                    m_instrumentation.ReceivedVideoBytes(msg.MessageLength);

                    Rcv_OP_VIDEO_STREAM(msg);
                    return;
                }
                else if (msg.OpCode == NetworkConstants.OP_STREAM_FRAME)
                {
                    // Stream frames are counted as video bytes, the same as video stream and
                    // keyframe messages.
                    m_instrumentation.ReceivedVideoBytes(msg.MessageLength);

                    Rcv_OP_STREAM_FRAME(msg);
                    return;
                }
                else
                {
                    switch (msg.OpCode)
                    {
                        case NetworkConstants.OP_NET_BLOB:
                            // An incoming blob, or a blob error, is handed to the stream and then
                            // acknowledged. Acknowledgements and deletions are passed on without
                            // an ack of their own.
                            m_stream.on_OP_NET_BLOB(msg);
                            m_stream.ack();
                            break;
                        case NetworkConstants.OP_NET_BLOB_ERROR:
                            m_stream.on_OP_NET_BLOB_ERROR(msg);
                            m_stream.ack();
                            break;
                        case NetworkConstants.OP_ACK_BLOB:
                            m_stream.on_OP_ACK_BLOB(msg);
                            break;
                        case NetworkConstants.OP_DEL_BLOB:
                            m_stream.on_OP_DEL_BLOB(msg);
                            break;
                        case NetworkConstants.OP_CODEC_INFO_LIST:
                            Rcv_OP_CODEC_INFO_LIST(msg);
                            break;
                        case NetworkConstants.OP_RESPONSE:
                            Rcv_OP_RESPONSE(msg);
                            break;
                        case NetworkConstants.OP_EVENTSVR_RESPONSE:
                            Rcv_OP_EVENTSVR_RESPONSE(msg);
                            break;
                        case NetworkConstants.OP_ENTER_ROOM:
                            Rcv_OP_ENTER_ROOM(msg);
                            break;
                        case NetworkConstants.OP_ROOM_SETTINGS:
                            Rcv_OP_ROOM_SETTINGS(msg);
                            break;
                        case NetworkConstants.OP_GET_ROOM_IMAGE_RESP:
                            rcv_OP_GET_ROOM_IMAGE_RESP(msg);
                            break;
                        case NetworkConstants.OP_NEED_KEY_FRAME:
                            Rcv_OP_NEED_KEY_FRAME(msg);
                            break;
                        case NetworkConstants.OP_CONTENT:
                            Rcv_OP_CONTENT(msg);
                            break;
                        case NetworkConstants.OP_SET_CURRENT_CONTENT:
                            Rcv_OP_SET_CURRENT_CONTENT(msg);
                            break;
                        case NetworkConstants.OP_CHAT_LINE:
                            Rcv_OP_CHAT_LINE(msg);
                            break;
                        case NetworkConstants.OP_CHAT_BULK:
                            Rcv_OP_CHAT_BULK(msg);
                            break;
                        case NetworkConstants.OP_CHAT_TYPING:
                            Rcv_OP_CHAT_TYPING(msg);
                            break;
                        case NetworkConstants.OP_CHAT_DELETE:
                            Rcv_OP_CHAT_DELETE();
                            break;
                        case NetworkConstants.OP_ES_ROOM_ADD_USER:
                            Rcv_OP_ES_ROOM_ADD_USER(msg);
                            break;
                        case NetworkConstants.OP_ROOM_DEL_USER:
                            Rcv_OP_ROOM_DEL_USER(msg);
                            break;
                        case NetworkConstants.OP_REQUEST_REMOTE_CONTROL:
                            Rcv_OP_REQUEST_REMOTE_CONTROL(msg);
                            break;
                        case NetworkConstants.OP_REQUEST_REMOTE_CONTROL_RESP:
                            Rcv_OP_REQUEST_REMOTE_CONTROL_RESP(msg);
                            break;
                        case NetworkConstants.OP_REQUEST_SHARE_SCREEN:
                            Rcv_OP_REQUEST_SHARE_SCREEN(msg);
                            break;
                        case NetworkConstants.OP_REQUEST_SHARE_SCREEN_RESP:
                            Rcv_OP_REQUEST_SHARE_SCREEN_RESP(msg);
                            break;
                        case NetworkConstants.OP_START_VIDEO:
                            Rcv_OP_START_VIDEO(msg);
                            break;
                        case NetworkConstants.OP_STOP_VIDEO:
                            Rcv_OP_STOP_VIDEO(msg);
                            break;
                        case NetworkConstants.OP_PAUSE_VIDEO:
                            Rcv_OP_PAUSE_VIDEO(msg);
                            break;
                        case NetworkConstants.OP_VIDEO_ANNOTATION:
                            Rcv_OP_VIDEO_ANNOTATION(msg);
                            break;
                        case NetworkConstants.OP_VIDEO_ANNOTATION_DEL:
                            Rcv_OP_VIDEO_ANNOTATION_DEL(msg);
                            break;
                        case NetworkConstants.OP_VIDEO_ANNOTATION_DEL_ALL:
                            Rcv_OP_VIDEO_ANNOTATION_DEL_ALL(msg);
                            break;
                        case NetworkConstants.OP_VIDEO_ZORDER:
                            Rcv_OP_VIDEO_ZORDER(msg);
                            break;
                        case NetworkConstants.OP_LASER_INPUT:
                            Rcv_OP_LASER_INPUT(msg);
                            break;
                        case NetworkConstants.OP_EJECT:
                            Rcv_OP_EJECT(msg);
                            break;
                        case NetworkConstants.OP_EJECT_ALL:
                            Rcv_OP_EJECT_ALL(msg);
                            break;
                        case NetworkConstants.OP_EJECT_PARTICIPANTS:
                            Rcv_OP_EJECT_PARTICIPANTS(msg);
                            break;
                        case NetworkConstants.OP_MOVE_TO_ROOM:
                            Rcv_OP_MOVE_TO_ROOM(msg);
                            break;
                        case NetworkConstants.OP_SET_SEAT_ASSIGNMENT:
                            Rcv_OP_SET_SEAT_ASSIGNMENT(msg);
                            break;
                        case NetworkConstants.OP_HAND_UP:
                            Rcv_OP_HAND_UP(msg);
                            break;
                        case NetworkConstants.OP_OCULUS_DATA:
                            // Both the original and the V1 form of this opcode share one handler,
                            // so that handler has to accept either payload.
                            Rcv_OP_OCULUS_DATA(msg);
                            break;
                        case NetworkConstants.OP_OCULUS_DATA_V1:
                            Rcv_OP_OCULUS_DATA(msg);
                            break;
                        case NetworkConstants.OP_AVATAR_DATA_LIST:
                            Rcv_OP_AVATAR_DATA_LIST(msg);
                            break;
                        case NetworkConstants.OP_SYNC_TASK_STEP:
                            Rcv_OP_SYNC_TASK_STEP(msg);
                            break;
                        case NetworkConstants.OP_TEXT_NOTES:
                            Rcv_OP_TEXT_NOTES(msg);
                            break;
                        case NetworkConstants.OP_HAND_DOWN:
                            Rcv_OP_HAND_DOWN(msg);
                            break;
                        case NetworkConstants.OP_HAND_DOWN_ALL:
                            Rcv_OP_HAND_DOWN_ALL();
                            break;
                        case NetworkConstants.OP_CONTENT_POSITION:
                            Rcv_OP_CONTENT_POSITION(msg);
                            break;
                        case NetworkConstants.OP_MOVIE_POSITION:
                            Rcv_OP_MOVIE_POSITION(msg);
                            break;
                        case NetworkConstants.OP_MOVIE_STATE:
                            Rcv_OP_MOVIE_STATE(msg);
                            break;
                        case NetworkConstants.OP_MOVIE_SET_VOLUME:
                            Rcv_OP_MOVIE_SET_VOLUME(msg);
                            break;
                        case NetworkConstants.OP_MOVIE_ENABLE_GREENSCREEN:
                            Rcv_OP_MOVIE_ENABLE_GREENSCREEN(msg);
                            break;
                        case NetworkConstants.OP_AVRC_CONTROL_REQUEST:
                            Rcv_OP_AVRC_CONTROL_REQUEST(msg);
                            break;
                        case NetworkConstants.OP_AVRC_CONTROL_REQUEST_RESPONSE:
                            Rcv_OP_AVRC_CONTROL_REQUEST_RESPONSE(msg);
                            break;
                        case NetworkConstants.OP_AVRC_GET_SETTINGS:
                            Rcv_OP_AVRC_GET_SETTINGS(msg);
                            break;
                        case NetworkConstants.OP_AVRC_GET_SETTINGS_RESPONSE:
                            Rcv_OP_AVRC_GET_SETTINGS_RESPONSE(msg);
                            break;
                        case NetworkConstants.OP_AVRC_ENABLE_MICROPHONE:
                            Rcv_OP_AVRC_ENABLE_MICROPHONE(msg);
                            break;
                        case NetworkConstants.OP_AVRC_ENABLE_SPEAKER:
                            Rcv_OP_AVRC_ENABLE_SPEAKER(msg);
                            break;
                        case NetworkConstants.OP_AVRC_ENABLE_CAMERA:
                            Rcv_OP_AVRC_ENABLE_CAMERA(msg);
                            break;
                        case NetworkConstants.OP_AVRC_SET_MIC_VOLUME:
                            Rcv_OP_AVRC_SET_MIC_VOLUME(msg);
                            break;
                        case NetworkConstants.OP_AVRC_SET_SPEAKER_VOLUME:
                            Rcv_OP_AVRC_SET_SPEAKER_VOLUME(msg);
                            break;
                        case NetworkConstants.OP_AVRC_SET_CAMERA_ZOOM:
                            Rcv_OP_AVRC_SET_CAMERA_ZOOM(msg);
                            break;
                        case NetworkConstants.OP_AVRC_SET_CAMERA_RESOLUTION:
                            Rcv_OP_AVRC_SET_CAMERA_RESOLUTION(msg);
                            break;
                        case NetworkConstants.OP_AVRC_CONTROL_FINISHED:
                            Rcv_OP_AVRC_CONTROL_FINISHED(msg);
                            break;
                        case NetworkConstants.OP_AVRC_ENABLE_LIGHT:
                            Rcv_OP_AVRC_ENABLE_LIGHT(msg);
                            break;
                        case NetworkConstants.OP_AVRC_GET_CAMERA_SNAP:
                            Rcv_OP_AVRC_GET_CAMERA_SNAP(msg);
                            break;
                        case NetworkConstants.OP_RECORDING:
                            Rcv_OP_RECORDING(msg);
                            break;
                        case NetworkConstants.OP_ROOM_USER_HEALTH_RESPONSE:
                            // Replies to the reports built in SendHealth arrive here and feed the
                            // ping timing in the instrumentation.
                            Rcv_OP_ROOM_USER_HEALTH_RESPONSE(msg);
                            break;
                        case NetworkConstants.OP_CONTENT_SIZE_CHANGED:
                            Rcv_OP_CONTENT_SIZE_CHANGED(msg);
                            break;
                        case NetworkConstants.OP_YES_NO_SHOW:
                            rcv_OP_YES_NO_SHOW(msg);
                            break;
                        case NetworkConstants.OP_YES_NO:
                            rcv_OP_YES_NO(msg);
                            break;
                        case NetworkConstants.OP_YES_NO_CLEAR:
                            rcv_OP_YES_NO_CLEAR(msg);
                            break;
                        case NetworkConstants.OP_TIMER_STATE:
                            rcv_OP_TIMER_STATE(msg);
                            break;
                        case NetworkConstants.OP_INSERT_TABLE_HEADER:
                            rcv_OP_INSERT_TABLE_HEADER(msg);
                            break;
                        case NetworkConstants.OP_MODIFY_TABLE_HEADER:
                            rcv_OP_MODIFY_TABLE_HEADER(msg);
                            break;
                        case NetworkConstants.OP_DELETE_TABLE_COLUMNS:
                            rcv_OP_DELETE_TABLE_COLUMNS(msg);
                            break;
                        case NetworkConstants.OP_TABLE_ROWS_INSERTED:
                            rcv_OP_TABLE_ROWS_INSERTED(msg);
                            break;
                        case NetworkConstants.OP_MODIFY_TABLE_ROW:
                            rcv_OP_MODIFY_TABLE_ROW(msg);
                            break;
                        case NetworkConstants.OP_DELETE_TABLE_ROWS:
                            rcv_OP_DELETE_TABLE_ROWS(msg);
                            break;
                        case NetworkConstants.OP_CLEAR_TABLE:
                            rcv_OP_CLEAR_TABLE(msg);
                            break;
                        case NetworkConstants.OP_UPDATE_TABLE_CELL:
                            rcv_OP_UPDATE_TABLE_CELL(msg);
                            break;
                        case NetworkConstants.OP_CLEAR_TABLE_CELLS:
                            rcv_OP_CLEAR_TABLE_CELLS(msg);
                            break;
                        case NetworkConstants.OP_SURVEY_START:
                            rcv_OP_SURVEY_START(msg);
                            break;
                        case NetworkConstants.OP_SURVEY_STOP:
                            rcv_OP_SURVEY_STOP(msg);
                            break;
                        case NetworkConstants.OP_SURVEY_SHARE:
                            rcv_OP_SURVEY_SHARE(msg);
                            break;
                        case NetworkConstants.OP_SURVEY_RESULTS:
                            rcv_OP_SURVEY_RESULTS(msg);
                            break;
                        case NetworkConstants.OP_SURVEY_CLEAR:
                            rcv_OP_SURVEY_CLEAR(msg);
                            break;
                        case NetworkConstants.OP_SURVEY_DATA:
                            rcv_OP_SURVEY_DATA(msg);
                            break;
                        case NetworkConstants.OP_SET_ROOM_PERMISSIONS:
                            rcv_OP_SET_ROOM_PERMISSIONS(msg);
                            break;
                        case NetworkConstants.OP_MEETING_ROLE_CHANGED:
                            rcv_OP_MEETING_ROLE_CHANGED(msg);
                            break;
                        case NetworkConstants.OP_USER_NAME_CHANGED:
                            Rcv_OP_USER_NAME_CHANGED(msg);
                            break;
                        case NetworkConstants.OP_VOIP_CONF_REQUEST:
                            rcv_OP_VOIP_CONF_REQUEST(msg);
                            break;
                        case NetworkConstants.OP_VOIP_CONF_RESPONSE:
                            Rcv_OP_VOIP_CONF_RESPONSE(msg);
                            break;
                        case NetworkConstants.OP_VOIP_CONF_CANCEL:
                            rcv_OP_VOIP_CONF_CANCEL(msg);
                            break;
                        case NetworkConstants.OP_OVERRIDE_PERMISSION_CHANGED:
                            rcv_OP_OVERRIDE_PERMISSION_CHANGED(msg);
                            break;
                        case NetworkConstants.OP_EVENT_INFO:
                            rcv_OP_EVENT_INFO(msg);
                            break;
                        case NetworkConstants.OP_EVENT_END:
                            rcv_OP_EVENT_END(msg);
                            break;
                        case NetworkConstants.OP_EVENT_DELETED:
                            rcv_OP_EVENT_DELETED(msg);
                            break;
                        case NetworkConstants.OP_GET_RECORDING_URL_RESP:
                            Rcv_OP_GET_RECORDING_URL_RESP(msg);
                            break;
                        case NetworkConstants.OP_REC_SVR_STATUS:
                            Rcv_OP_REC_SVR_STATUS(msg);
                            break;
                        case NetworkConstants.OP_OPEN_PROFILE_ITEM:
                            Rcv_OP_OPEN_PROFILE_ITEM(msg);
                            break;
                        case NetworkConstants.OP_CLOSE_PROFILE_ITEM:
                            Rcv_OP_CLOSE_PROFILE_ITEM(msg);
                            break;
                        case NetworkConstants.OP_MODIFY_PROFILE_ITEM:
                            Rcv_OP_MODIFY_PROFILE_ITEM(msg);
                            break;
                        case NetworkConstants.OP_P2P_TRY:
                            Rcv_OP_P2P_TRY(msg);
                            break;
                        case NetworkConstants.OP_P2P_ACCEPT:
                            Rcv_OP_P2P_ACCEPT(msg);
                            break;
                        case NetworkConstants.OP_P2P_REJECT:
                            Rcv_OP_P2P_REJECT(msg);
                            break;
                        case NetworkConstants.OP_P2P_CANCEL:
                            Rcv_OP_P2P_CANCEL(msg);
                            break;
                        case NetworkConstants.OP_P2P_METRICS:
                            Rcv_OP_P2P_METRICS(msg);
                            break;
                        case NetworkConstants.OP_P2P_INVITE_V2:
                            Rcv_OP_P2P_INVITE_V2(msg);
                            break;
                        case NetworkConstants.OP_RECORDING_FORCE_STOP:
                            Rcv_OP_RECORDING_FORCE_STOP(msg);
                            break;
                        case NetworkConstants.OP_ROOM_USERS_HEALTH:
                            Rcv_OP_ROOM_USERS_HEALTH(msg);
                            break;
                        case NetworkConstants.OP_SUPPORT_AGENT_CLIENT_REQUEST:
                            Rcv_OP_SUPPORT_AGENT_CLIENT_REQUEST(msg);
                            break;
                        case NetworkConstants.OP_DISPLAY_MENU_FOR_IDENTIFIED_ITEM:
                            Rcv_OP_DISPLAY_MENU_FOR_IDENTIFIED_ITEM(msg);
                            break;
                        case NetworkConstants.OP_GET_IDENTIFIABLE_KEY_WORDS_RESP:
                            Rcv_OP_GET_IDENTIFIABLE_KEY_WORDS_RESP(msg);
                            break;
                        case NetworkConstants.OP_VIDEO_ANALYSIS_DATA:
                            Rcv_OP_VIDEO_ANALYSIS_DATA(msg);
                            break;
                        case NetworkConstants.OP_NOTIFY_ROOM_RENAME:
                            Rcv_OP_NOTIFY_ROOM_RENAME(msg);
                            break;
                        case NetworkConstants.OP_CONTENT_OPERATION_RESPONSE:
                            Rcv_OP_CONTENT_OPERATION_RESPONSE(msg);
                            break;
                        case NetworkConstants.OP_GET_CONTACTS_RESP:
                            Rcv_OP_GET_CONTACTS_RESP(msg);
                            break;
                        case NetworkConstants.OP_LAUNCH_FOR_ALL:
                            Rcv_OP_LAUNCH_FOR_ALL(msg);
                            break;
                        case NetworkConstants.OP_GET_INVITE_ROLES_AND_OPTIONS_RESP:
                            Rcv_OP_GET_INVITE_ROLES_AND_OPTIONS_RESP(msg);
                            break;
                        case NetworkConstants.OP_MIC_ON:
                            Rcv_OP_MIC_ON(msg);
                            break;
                        case NetworkConstants.OP_MIC_OFF:
                            Rcv_OP_MIC_OFF(msg);
                            break;
                        default:
                            // We are here if we received a message that we haven't
                            // implemented in the RoomClient.
                            m_logger.DLog("Room Not handling that Network Message {0}", msg.OpCode);
                            // Opcodes with no case here are only written to the debug log and
                            // otherwise dropped.
                            break;
                    }
                }
            }
        }
        #region Room operation support
        #region Errors and responses
        /// <summary>
        /// Reads a leading 64-bit value and discards it, then reads the command id, command code
        /// and response code. Every response is logged, but only a code other than Ok is reported
        /// to vclientApi, together with the command code it belongs to.
        /// </summary>
        void Rcv_OP_RESPONSE(ObjectMsg msg)
        {
            msg.ReadUInt64();
            ushort cmdId = msg.ReadUInt16();
            ushort commandCode = msg.ReadUInt16();
            ushort responseCode = msg.ReadUInt16();

            m_logger.DLog("ERROR: cmdid {0}, commandCode {1},  responseCode {2}", cmdId, commandCode, responseCode);
            if (responseCode != (ushort)ResultCode.Ok)
            {
                vclientApi.OnRoomError(commandCode, responseCode);
            }
        }

        /// <summary>
        /// Skips the origin and the token, then reports a failure under the subtype. The subtype
        /// fills the command-code slot of OnRoomError, so event server failures reach the same
        /// callback as room failures.
        /// </summary>
        void Rcv_OP_EVENTSVR_RESPONSE(ObjectMsg msg)
        {
            msg.ReadUInt64(); // origin
            msg.ReadUInt64(); // token
            ushort subType = msg.ReadUInt16();
            ushort responseCode = msg.ReadUInt16();

            if (responseCode != (ushort)ResultCode.Ok)
            {
                vclientApi.OnRoomError(subType, responseCode);
            }
        }
        #endregion
        #region Stream Operations
        /// <summary>
        /// Builds a comma-separated list, with no spaces, of the codecs this device can encode, in
        /// the order Rtv, V2, Dct. If only Rtv and Dct can be encoded, the result is their two
        /// names joined by one comma. If none can, the result is the empty string.
        /// </summary>
        public static String buildCodecList()
        {
            IDevice device = BaseDevice.CreateNewInstance();
            // Build list from the codecs that we support
            MediaCodec[] supportedCodecs = new MediaCodec[] { MediaCodec.Rtv,
                MediaCodec.V2,
                MediaCodec.Dct };
            String str = String.Empty;
            foreach (MediaCodec codec in supportedCodecs)
            {
                // The true flag asks about encoding, as SendCodecInfo shows by filing true results
                // under encoders.
                if (device.IsCodecSupported(codec, true))
                {
                    if (str.Length > 0)
                    {
                        str += ",";
                    }
                    str += Util.CodecToString(codec);
                }
            }
            return str;
        }

        /// <summary>
        /// Announces this user's codec capabilities. It sends the user id, then the encoder count
        /// and codes, then the decoder count and codes, each code as a UInt16. The decoder part is
        /// what receiving clients read in Rcv_OP_CODEC_INFO_LIST when they choose an encoder.
        /// </summary>
        public void SendCodecInfo()
        {
            IDevice device = BaseDevice.CreateNewInstance();

            // Build list from the codecs that we support
            MediaCodec[] supportedCodecs = new MediaCodec[] { MediaCodec.Rtv,
                MediaCodec.V2,
                MediaCodec.Dct };

            List<MediaCodec> encoders = new List<MediaCodec>();
            List<MediaCodec> decoders = new List<MediaCodec>();
            foreach (MediaCodec codec in supportedCodecs)
            {
                // Encoding and decoding are checked separately, so a codec can appear in both
                // lists, in one of them, or in neither.
                if (device.IsCodecSupported(codec, true))
                    encoders.Add(codec);
                if (device.IsCodecSupported(codec, false))
                    decoders.Add(codec);
            }

            ObjectMsg msg = new ObjectMsg(42);
            msg.SendUInt64(userRecord.userId);

            msg.SendUInt16((UInt16)encoders.Count);
            foreach (MediaCodec codec in encoders)
            {
                msg.SendUInt16((ushort)codec);
            }

            msg.SendUInt16((UInt16)decoders.Count);
            foreach (MediaCodec codec in decoders)
            {
                msg.SendUInt16((ushort)codec);
            }

            SendNetworkMessage(msg);
        }

        /// <summary>
        /// Formats codec codes for display, with a comma and a space between names. It returns
        /// "Empty" for a null or empty list.
        /// </summary>
        private static String codecListToDisplayString(List<UInt16> list)
        {
            if (list == null || list.Count == 0)
            {
                return "Empty";
            }
            String str = String.Empty;
            foreach (UInt16 codec in list)
            {
                // Each code is cast back to MediaCodec before it is named, so a code this client
                // does not define still goes through CodecToString.
                String codecString = Util.CodecToString((MediaCodec)codec);
                if (str.Length > 0)
                {
                    str += ", ";
                }
                str += codecString;
            }
            return str;
        }

        /// <summary>
        /// Reads a UInt32 user count, then for each user an id, an encoder list that is skipped and
        /// a decoder list that is kept. It then picks the encoder that every listed user can
        /// decode. _bestCodec is replaced before OnCodecUpdate fires, so listeners that call
        /// getBestCompatibleEncoder see the new choice.
        /// </summary>
        private void Rcv_OP_CODEC_INFO_LIST(ObjectMsg msg)
        {
            Dictionary<UInt64, List<UInt16>> userSupportedDecoders = new Dictionary<ulong, List<ushort>>();
            UInt32 count = msg.ReadUInt32();
            for (UInt32 i = 0; i < count; ++i)
            {
                UInt64 id = msg.ReadUInt64();

                UInt16 encoderCount = msg.ReadUInt16();
                // The encoder codes still have to be read so that the reader reaches the decoder
                // count. Only the decoders matter when choosing what this client sends.
                for (UInt16 j = 0; j < encoderCount; ++j)
                {
                    msg.ReadUInt16();
                }

                List<UInt16> decoders = new List<ushort>();

                UInt16 decoderCount = msg.ReadUInt16();
                for (UInt16 j = 0; j < decoderCount; ++j)
                {
                    UInt16 decoder = msg.ReadUInt16();
                    decoders.Add(decoder);
                }

                // Dictionary.Add throws if the same user id appears twice in one list.
                userSupportedDecoders.Add(id, decoders);
            }

            _bestCodec = findBestCompatibleEncoder(userSupportedDecoders);

            vclientApi.OnCodecUpdate();
        }

        /// <summary>
        /// Decides whether every user in the list can decode the codec. With a null or empty list,
        /// only Rtv passes. A user who listed no decoders is taken to handle Rtv and nothing else;
        /// every other user must list the codec's code. Example: one user with {Rtv, V2} and one
        /// with an empty list accept Rtv, but V2 is rejected because of the second user.
        /// </summary>
        private static bool isDecodingSupportedByAllUsers(
     Dictionary<UInt64, List<UInt16>> userSupportedDecoders,
     MediaCodec codec)
        {
            if (userSupportedDecoders == null ||
                userSupportedDecoders.Count == 0)
            {
                return codec == MediaCodec.Rtv;
            }

            foreach (var kvp in userSupportedDecoders)
            {
                if (kvp.Value.Count == 0)
                {
                    if (codec == MediaCodec.Rtv)
                    {
                        continue;
                    }
                    return false;
                }
                if (!kvp.Value.Contains((UInt16)codec))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the encoder chosen from the most recent codec info list. Until a list arrives,
        /// this is the field's initial value.
        /// </summary>
        public MediaCodec getBestCompatibleEncoder()
        {
            return _bestCodec;
        }

        /// <summary>
        /// Tries Dct, then V2, then Rtv, and returns the first codec this device can encode and
        /// every user can decode. Example: if the only user lists Rtv and V2, and the device can
        /// encode all three, Dct fails the user check and V2 is returned.
        /// </summary>
        private static MediaCodec findBestCompatibleEncoder(Dictionary<UInt64, List<UInt16>> userSupportedDecoders)
        {
            IDevice device = BaseDevice.CreateNewInstance();

            // Ordered from worst to best.
            MediaCodec[] supportedCodecs = new MediaCodec[]
            {
                MediaCodec.Dct,
                MediaCodec.V2,
                MediaCodec.Rtv
            };

            foreach (MediaCodec codec in supportedCodecs)
            {
                if (device.IsCodecSupported(codec, true) &&
                    isDecodingSupportedByAllUsers(userSupportedDecoders, codec))
                {
                    return codec;
                }
            }

            // When no codec qualifies, Rtv is returned anyway, without checking whether this
            // device can encode it.
            return MediaCodec.Rtv;
        }


        #endregion
        #region Voice and video chat operations
        /// <summary>
        /// The remote control handlers share one pattern. Each reads the sender, the recipient and
        /// the room id, plus any payload, then returns without a callback unless the room is this
        /// client's room and the recipient is this user. Here the payload is read before the
        /// checks, so the reads always run in wire order.
        /// </summary>
        private void Rcv_OP_AVRC_GET_CAMERA_SNAP(ObjectMsg msg)
        {
            ulong from = msg.ReadUInt64();
            ulong to = msg.ReadUInt64();
            ulong roomId = msg.ReadUInt64();
            // this.roomId is the client's own room; the local variable of the same name holds the
            // id carried by the message.
            if (roomId != this.roomId) return;
            if (to != m_userRecord.userId) return;

            vclientApi.onAVRC_GetCameraSnap(from);
        }

        private void Rcv_OP_AVRC_ENABLE_LIGHT(ObjectMsg msg)
        {
            ulong from = msg.ReadUInt64();
            ulong to = msg.ReadUInt64();
            ulong roomId = msg.ReadUInt64();
            // The flag is read before the routing checks, so it is consumed even when the message
            // is dropped.
            bool turnOn = msg.ReadBool();
            if (roomId != this.roomId) return;
            if (to != m_userRecord.userId) return;

            vclientApi.onAVRC_EnableLight(from, turnOn);
        }

        private void Rcv_OP_AVRC_CONTROL_FINISHED(ObjectMsg msg)
        {
            ulong from = msg.ReadUInt64();
            ulong to = msg.ReadUInt64();
            ulong roomId = msg.ReadUInt64();
            if (roomId != this.roomId) return;
            if (to != m_userRecord.userId) return;

            vclientApi.onAVRC_ControlFinished(from);
        }

        private void Rcv_OP_AVRC_SET_CAMERA_RESOLUTION(ObjectMsg msg)
        {
            ulong from = msg.ReadUInt64();
            ulong to = msg.ReadUInt64();
            ulong roomId = msg.ReadUInt64();
            // Width and height are passed on as read, with no range check.
            int width = msg.ReadInt32();
            int height = msg.ReadInt32();
            if (roomId != this.roomId) return;
            if (to != m_userRecord.userId) return;

            vclientApi.onAVRC_SetCameraResolution(from, width, height);
        }

        private void Rcv_OP_AVRC_SET_CAMERA_ZOOM(ObjectMsg msg)
        {
            ulong from = msg.ReadUInt64();
            ulong to = msg.ReadUInt64();
            ulong roomId = msg.ReadUInt64();
            // The zoom level, like the volume levels below, goes to vclientApi unchanged.
            int level = msg.ReadInt32();
            if (roomId != this.roomId) return;
            if (to != m_userRecord.userId) return;
            vclientApi.onAVRC_SetCameraZoom(from, level);
        }

        private void Rcv_OP_AVRC_SET_SPEAKER_VOLUME(ObjectMsg msg)
        {
            ulong from = msg.ReadUInt64();
            ulong to = msg.ReadUInt64();
            ulong roomId = msg.ReadUInt64();
            int level = msg.ReadInt32();
            if (roomId != this.roomId) return;
            if (to != m_userRecord.userId) return;
            vclientApi.onAVRC_SetSpeakerVolume(from, level);
        }

        private void Rcv_OP_AVRC_SET_MIC_VOLUME(ObjectMsg msg)
        {
            ulong from = msg.ReadUInt64();
            ulong to = msg.ReadUInt64();
            ulong roomId = msg.ReadUInt64();
            int level = msg.ReadInt32();
            if (roomId != this.roomId) return;
            if (to != m_userRecord.userId) return;

            vclientApi.onAVRC_SetMicVolume(from, level);
        }

        private void Rcv_OP_AVRC_ENABLE_CAMERA(ObjectMsg msg)
        {
            ulong from = msg.ReadUInt64();
            ulong to = msg.ReadUInt64();
            ulong roomId = msg.ReadUInt64();
            bool enable = msg.ReadBool();
            if (roomId != this.roomId) return;
            if (to != m_userRecord.userId) return;
            vclientApi.onAVRC_EnableCamera(from, enable);
        }

        private void Rcv_OP_AVRC_ENABLE_SPEAKER(ObjectMsg msg)
        {
            ulong from = msg.ReadUInt64();
            ulong to = msg.ReadUInt64();
            ulong roomId = msg.ReadUInt64();
            bool enable = msg.ReadBool();
            if (roomId != this.roomId) return;
            if (to != m_userRecord.userId) return;

            vclientApi.onAVRC_EnableSpeaker(from, enable);
        }

        /// <summary>
        /// Unlike the other handlers in this region, this one checks the room and the recipient
        /// before reading the settings. A message meant for someone else is left with its settings
        /// unread.
        /// </summary>
        private void Rcv_OP_AVRC_GET_SETTINGS_RESPONSE(ObjectMsg msg)
        {
            ulong from = msg.ReadUInt64();
            ulong to = msg.ReadUInt64();
            ulong roomId = msg.ReadUInt64();
            if (roomId != this.roomId) return;
            if (to != m_userRecord.userId) return;

            // After the routing fields come a string and four flags for the microphone, speaker,
            // camera and light. Next are six ints: microphone level, speaker level, zoom, maximum
            // zoom, and front camera width and height. Last is an Int32 count of width and height
            // pairs.
            string testString = msg.ReadString();
            bool microphoneEnabled = msg.ReadBool();
            bool speakerEnabled = msg.ReadBool();
            bool cameraEnabled = msg.ReadBool();
            bool lightEnabled = msg.ReadBool();
            int microphoneLevel = msg.ReadInt32();
            int speakerLevel = msg.ReadInt32();
            int cameraZoomLevel = msg.ReadInt32();
            int maxCameraZoom = msg.ReadInt32();
            int frontCameraWidth = msg.ReadInt32();
            int frontCameraHeight = msg.ReadInt32();
            List<MySize> preferedResolutions = new List<MySize>();
            int listCount = msg.ReadInt32();
            // A count of zero or less gives an empty resolution list, because the loop body never
            // runs.
            for (int i = 0; i < listCount; i++)
            {
                int width = msg.ReadInt32();
                int height = msg.ReadInt32();
                preferedResolutions.Add(new MySize(width, height));
            }
            vclientApi.onAVRC_GetSettingsResponse(from, testString, microphoneEnabled, speakerEnabled, cameraEnabled,
                lightEnabled, microphoneLevel, speakerLevel, cameraZoomLevel, maxCameraZoom, frontCameraWidth, frontCameraHeight, preferedResolutions);
        }

        private void Rcv_OP_AVRC_ENABLE_MICROPHONE(ObjectMsg msg)
        {
            ulong from = msg.ReadUInt64();
            ulong to = msg.ReadUInt64();
            ulong roomId = msg.ReadUInt64();
            bool enable = msg.ReadBool();
            if (roomId != this.roomId) return;
            if (to != m_userRecord.userId) return;
            vclientApi.onAVRC_EnableMicrophone(from, enable);
        }

        private void Rcv_OP_AVRC_GET_SETTINGS(ObjectMsg msg)
        {
            ulong from = msg.ReadUInt64();
            ulong to = msg.ReadUInt64();
            ulong roomId = msg.ReadUInt64();
            if (roomId != this.roomId) return;
            if (to != m_userRecord.userId) return;
            vclientApi.onAVRC_GetSettings(from);
        }

        private void Rcv_OP_AVRC_CONTROL_REQUEST_RESPONSE(ObjectMsg msg)
        {
            ulong from = msg.ReadUInt64();
            ulong to = msg.ReadUInt64();
            ulong roomId = msg.ReadUInt64();
            // The answer flag is read before the routing checks and reaches vclientApi alongside
            // the sender id.
            bool accepted = msg.ReadBool();
            if (roomId != this.roomId) return;
            if (to != m_userRecord.userId) return;
            vclientApi.onAVRC_ControlRequestResponse(from, accepted);
        }

        /// <summary>
        /// A control request carries nothing beyond the routing fields, so the sender id is all
        /// vclientApi receives.
        /// </summary>
        private void Rcv_OP_AVRC_CONTROL_REQUEST(ObjectMsg msg)
        {
            ulong from = msg.ReadUInt64();
            ulong to = msg.ReadUInt64();
            ulong roomId = msg.ReadUInt64();
            if (roomId != this.roomId) return;
            if (to != m_userRecord.userId) return;
            vclientApi.onAVRC_ControlRequest(from);
        }
        #endregion
        #endregion
    }
}
