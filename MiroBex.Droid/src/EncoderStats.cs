/*
 * Measures encoder output for one stream. start records the stream's tag, size, SPS length and
 * start time; each addFrame adds one encoded frame's byte size. When the 300th frame arrives, it
 * logs the average frame size and elapsed time once, then ignores frames until start is called
 * again.
 */
using System;
using Base;
using static Base.Util;

class EncoderStats
{
	private string _tag = string.Empty;
	private int _w;
	private int _h;
	private DateTime _startTime;
	private int _spsSize;
	private int _curFrame;
	private int _totalEncodingSize;

	private const int MAXFRAMES = 300;

	public void start(string tag, int w, int h, int spsSize)
	{
		_tag = tag;
		_w = w;
		_h = h;
		_startTime = DateTime.Now;
		_spsSize = spsSize;
		_curFrame = 0;
		_totalEncodingSize = 0;
	}

	public void addFrame(int size)
	{
		if (_curFrame >= MAXFRAMES)
			return;
		_totalEncodingSize += size;
		_curFrame++;
		if (_curFrame == MAXFRAMES)
		{
			DateTime now = DateTime.Now;
			TimeSpan duration = now.Subtract(_startTime);
			// For example, 300 frames totalling 1,500,000 bytes log Avg=5000.
			float avg = _totalEncodingSize / (float)MAXFRAMES;
			Logger.DLog($"EncodingStat: {_tag}({_w}x{_h}) Frames={MAXFRAMES} Sps={_spsSize} Avg={avg} Time={duration}");
		}
	}
}
