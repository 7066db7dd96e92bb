// Stands in for the video plug-in's MediaPlayerCtrl. Nothing is decoded or drawn: Load reads the MP4's
// duration and frame size from its header, and playing moves the position on with the frames' time.
using System.IO;
using System.Text;
using UnityEngine;

public class MediaPlayerCtrl : MonoBehaviour
{
    public delegate void VideoEnd();

    public enum MEDIAPLAYER_STATE
    {
        NOT_READY,
        READY,
        PLAYING,
        PAUSED,
        STOPPED,
        END
    }

    public string m_strFileName;
    public GameObject[] m_TargetMaterial;
    public bool m_bAutoPlay;

    public VideoEnd OnEnd;
    public VideoEnd OnReady;
    public VideoEnd OnVideoFirstFrameReady;

    MEDIAPLAYER_STATE state = MEDIAPLAYER_STATE.NOT_READY;
    float position;
    int duration, width, height;
    float volume = 1;
    bool firstFrameShown;

    public void Load(string path)
    {
        m_strFileName = path;
        byte[] data = File.ReadAllBytes(path.StartsWith("file://") ? path.Substring("file://".Length) : path);
        ReadBoxes(data, 0, data.Length);
        position = 0;
        firstFrameShown = false;
        state = MEDIAPLAYER_STATE.READY;
        if (OnReady != null)
            OnReady();
        if (m_bAutoPlay)
            Play();
    }

    /// <summary>Walks the MP4 boxes: mvhd gives the duration, a video track's tkhd the frame size.</summary>
    void ReadBoxes(byte[] data, int start, int end)
    {
        for (int i = start; i + 8 <= end;)
        {
            int size = ReadInt(data, i);
            string type = Encoding.ASCII.GetString(data, i + 4, 4);
            if (size < 8 || i + size > end)
                return;
            if (type == "moov" || type == "trak")
                ReadBoxes(data, i + 8, i + size);
            else if (type == "mvhd")
            {
                bool longTimes = data[i + 8] == 1;
                int timescale = ReadInt(data, i + (longTimes ? 28 : 20));
                long length = longTimes ? ((long)ReadInt(data, i + 32) << 32) | (uint)ReadInt(data, i + 36) : (uint)ReadInt(data, i + 24);
                duration = (int)(length * 1000 / timescale);
            }
            else if (type == "tkhd" && ReadInt(data, i + size - 8) != 0)
            {
                width = ReadInt(data, i + size - 8) >> 16;
                height = ReadInt(data, i + size - 4) >> 16;
            }
            i += size;
        }
    }

    static int ReadInt(byte[] data, int at)
    {
        return (data[at] << 24) | (data[at + 1] << 16) | (data[at + 2] << 8) | data[at + 3];
    }

    void Update()
    {
        if (state != MEDIAPLAYER_STATE.PLAYING)
            return;
        if (!firstFrameShown)
        {
            firstFrameShown = true;
            if (OnVideoFirstFrameReady != null)
                OnVideoFirstFrameReady();
        }
        position += Time.deltaTime * 1000;
        if (position >= duration)
        {
            position = duration;
            state = MEDIAPLAYER_STATE.END;
            if (OnEnd != null)
                OnEnd();
        }
    }

    public void Play()
    {
        state = MEDIAPLAYER_STATE.PLAYING;
    }

    public void Pause()
    {
        state = MEDIAPLAYER_STATE.PAUSED;
    }

    public void Stop()
    {
        position = 0;
        state = MEDIAPLAYER_STATE.STOPPED;
    }

    public void SeekTo(int ms)
    {
        position = ms;
    }

    public int GetSeekPosition()
    {
        return (int)position;
    }

    public int GetDuration()
    {
        return duration;
    }

    public int GetVideoWidth()
    {
        return width;
    }

    public int GetVideoHeight()
    {
        return height;
    }

    public void SetVolume(float volume)
    {
        // The volume is only stored and no sound plays, whereas the plug-in uses it to set the
        // audio level.
        this.volume = volume;
    }

    public MEDIAPLAYER_STATE GetCurrentState()
    {
        return state;
    }
}
