/*
 * Registers SE and BGM definitions by string key and plays them. BGM goes through
 * AudioController's "loop" or "intro_loop" items, and each started track is pushed on a stack so
 * StopBGM fades and stops the most recent one. SEs play on a fixed pool of AudioSource components
 * created in Awake; each busy source is tracked by a Node in playingList together with the
 * VolumeInfo that limits how many instances play and at what volume. LateUpdate advances every
 * node, clears finished handles, cancels their pending task and drops their nodes, which returns
 * those sources to the pool. Awake also loads the "MainMixer" resource, indexes its groups by name
 * and subscribes to Application.SceneRemoved, so Application.Instance must already exist at that
 * point.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

namespace Priratix
{
    /// <summary>
    /// サウンドマネージャ
    /// </summary>
    /// <remarks>
    /// 以下を実現するサウンドマネージャ.
    /// ・SE 定義、BGM 定義機能
    /// ・SE 再生、BGM 再生機能
    ///     再生に際して、キーがサウンドマネージャに登録されている必要がある.
    /// ・複数 SE による音声出力機能
    ///     SE は定義された数だけ同時に再生できる.
    ///     再生できない場合は、再生しない.
    /// BGM クロスフェードについては考慮しない.
    /// </remarks>
    public class SoundManager : MonoBehaviour
    {
        // 音声ソースの数.
        [SerializeField]
        private int m_audiosourceNum = 16;

        // 音声バス
        private Dictionary<string, AudioMixerGroup> m_audioGruops = new Dictionary<string, AudioMixerGroup>(8);

        /// <summary>
        /// Each successful PlayBGM pushes here without stopping the previous track; StopBGMProcess
        /// pops and CurrentBGM peeks.
        /// </summary>
        private Stack<AudioObject> bgmStack = new Stack<AudioObject>();
        /// <summary>
        /// Values are SEParameter or BGMParameter, and PlaySE and PlayBGM cast to their own type,
        /// so playing a key registered as the other kind throws InvalidCastException.
        /// </summary>
        private Dictionary<string, Parameter> audioClips = new Dictionary<string, Parameter>();

        // 再生中の音声ソースのリスト
        private List<Node> playingList = new List<Node>();
        /// <summary>
        /// Filled in Awake with m_audiosourceNum sources; a source counts as free when no Node in
        /// playingList refers to it.
        /// </summary>
        private List<AudioSource> audioSourceList;

        // サウンドミュート.
        private bool isMute;

        // オーディオミキサー.
        private AudioMixer mixer;

        // SE 定義のスキーマ定義
        private class SEParameter : Parameter
        {
            /// <summary>
            /// One entry per simultaneous instance; the count becomes the VolumeInfo MaxNum and
            /// each entry is the volume used for that instance.
            /// </summary>
            public List<float> volume { get; set; }

            public int maxNum { get; set; }

            public string mixer { get; set; }

            public bool loop { get; set; }
        }

        // BGM 定義のスキーマ定義
        private class BGMParameter : Parameter
        {
            public float volume { get; set; }

            public AudioClip introClip { get; set; }
        }

        public class Parameter
        {
            public Scene ownerScene { get; set; }
            public AudioClip audioClip { get; set; }
        };

        // 再生中の BGM、SE
        private class Node
        {
            /// <summary>
            /// Empty for nodes created by PlayDelayed(AudioClip), which GetNode(string) can never
            /// find.
            /// </summary>
            public string key;
            public AudioSourceHandle handle;
            public ITask task;
            public VolumeInfo volumeInfo;

            public Node(string key, AudioSourceHandle handle, ITask task, VolumeInfo volumeInfo)
            {
                this.key = key;
                this.handle = handle;
                this.task = task;
                this.volumeInfo = volumeInfo;
            }
        }

        // コンストラクタ.
        private SoundManager()
        {
        }

        //シングルトンで実装
        private static SoundManager _instance;

        /// <summary>
        /// シングルトンなのでClassを返す
        /// </summary>
        /// <value>The instance.</value>
        public static SoundManager Instance
        {
            get
            {
                // Creating the GameObject with the component type runs its Awake immediately,
                // which sets _instance before GetComponent is called.
                if (_instance == null)
                {
                    GameObject obj = new GameObject("SoundManager", typeof(SoundManager));
                    _instance = obj.GetComponent<SoundManager>();
                }

                return _instance;
            }
        }

        /// <summary>
        /// エフェクト音源を追加.
        /// </summary>
        public void AppendSEAudio( Scene ownerScene, string key, AudioClip audioClip, List<float> volume, string mixer, bool isLoop = false)
        {
            SEParameter parameter = new SEParameter();
            parameter.volume = volume;
            parameter.audioClip = audioClip;
            parameter.mixer = mixer;
            parameter.loop = isLoop;
            this.AppendAudioClip(key, parameter);
        }

        /// <summary>
        /// BGM 音源を追加
        /// </summary>
        public void AppendBGMAudio(Scene ownerScene ,string key, AudioClip introClip, AudioClip loopClip,  float volume)
        {
            BGMParameter parameter = new BGMParameter();
            parameter.ownerScene = ownerScene;
            parameter.volume = volume;
            parameter.audioClip = loopClip;
            parameter.introClip = introClip;
            this.AppendAudioClip(key, parameter);
        }

        /// <summary>
        /// 音声クリップを追加.
        /// </summary>
        private void AppendAudioClip(string key, Parameter parameter = null)
        {
            // The first registration of a key wins; later calls with the same key are silently
            // ignored.
            if (this.audioClips.ContainsKey(key))
            {
                return;
            }

            this.audioClips.Add(key, parameter);
        }

        /// <summary>
        /// 音声クリップを削除.
        /// </summary>
        /// <param name="key">Key.</param>
        public void RemoveAudioClip(string key)
        {
            if (this.audioClips.ContainsKey(key) == false)
            {
                throw new KeyNotFoundException(key + " はサウンドマネージャーに登録されていません.");
            }

            this.audioClips.Remove( key);
        }

        /// <summary>
        /// シーンのサウンドオブジェクトを削除.
        /// </summary>
        /// <param name="scene">Scene.</param>
        public void RemoveAudioClips( Scene scene )
        {
            // The lazy query is copied into a LinkedList first because removing from the
            // dictionary while enumerating it would throw.
            var removeList = this.audioClips.Where(tuple => tuple.Value.ownerScene == scene).Select( tuple => tuple.Key );
            var removeList2 = new LinkedList<string>(removeList);

            foreach (var item in removeList2)
            {
                this.audioClips.Remove(item);
            }
        }

        /// <summary>
        /// 全ての音声クリップを削除.
        /// </summary>
        public void RemoveAudioClips( )
        {
            this.audioClips.Clear();
        }

        /// <summary>
        /// Mono Behaviour の Awake メッソド.
        /// </summary>
        public void Awake()
        {
            // A second SoundManager destroys its own GameObject and returns before building a
            // source pool or subscribing to events.
            if (_instance == null)
            {
                _instance = this;
            }
            else if (_instance != this)
            {
                Destroy(gameObject);
                return;
            }

            CreateAudioSourceList();

            // If the resource is missing the mixer stays null and the following FindMatchingGroups
            // call throws.
            _instance.mixer = Resources.Load<AudioMixer>("MainMixer");

            // An empty path matches every group, so all groups of the mixer are indexed; duplicate
            // group names would make Dictionary.Add throw.
            var groups = Instance.mixer.FindMatchingGroups(string.Empty);

            foreach (var group in groups)
            {
                _instance.m_audioGruops.Add(group.name, group);
            }

            // Definitions registered with an owner scene are dropped when Application raises
            // SceneRemoved for that scene.
            Application.Instance.SceneRemoved += RemoveAudioClips;
        }

        /// <summary>
        /// Mono Behaviour の LateUpdate メッソド.
        /// </summary>
        public void LateUpdate()
        {
            // Each node has its VolumeInfo counted down, and a finished handle has its source
            // cleared and any unfinished task cancelled.
            foreach (var node in playingList)
            {
                if (node.handle.isPlaying == true)
                {
                    node.handle.IsPaused = false;
                }

                // Nodes made by PlayDelayed(AudioClip) have no VolumeInfo and are skipped here.
                if (node.volumeInfo != null)
                {
                    node.volumeInfo.Update();
                }

                if (node.handle.IsFinished == true)
                {
                    node.handle.ClearSource();

                    if (node.task != null &&
                        node.task.IsFinished == false)
                    {
                        node.task.Cancel();
                    }
                }
            }

            // Finished nodes are removed only after the loop, because a List cannot be modified
            // while foreach runs over it.
            this.playingList.RemoveAll(item => item.handle.IsFinished == true);
        }

        // BGM を再生する.
        public void PlayBGM(string key)
        {
            if (Mute)
            {
                return;
            }

            if (audioClips.ContainsKey(key) == false)
            {
                throw new KeyNotFoundException(key + " はサウンドマネージャに登録されていません.");
            }

            Parameter parameter = audioClips[key];
            BGMParameter bgmParameter = (BGMParameter)parameter;

            // Without an intro, the loop clip goes into the single sub-item of "loop"; otherwise
            // "intro_loop" gets the intro in sub-item 0 and the loop in sub-item 1. The shared
            // AudioItem is changed in place, so those clips stay set until the next PlayBGM.
            if (bgmParameter.introClip == null)
            {
                AudioItem item = AudioController.GetAudioItem("loop");
                item.subItems[0].Clip = bgmParameter.audioClip;

                var mainBgm = AudioController.Play("loop");

                // Volume is applied after Play starts the track; when AudioController returns
                // null, nothing is pushed.
                if (mainBgm != null)
                {
                    mainBgm.volume = bgmParameter.volume;

                    this.bgmStack.Push(mainBgm);
                }
            }
            else
            {
                AudioItem item = AudioController.GetAudioItem("intro_loop");
                item.subItems[0].Clip = bgmParameter.introClip;
                item.subItems[1].Clip = bgmParameter.audioClip;

                var mainBgm = AudioController.Play("intro_loop");

                if (mainBgm != null)
                {
                    mainBgm.volume = bgmParameter.volume;
                    this.bgmStack.Push(mainBgm);
                }
            }
        }

        /// <summary>
        /// 現在のBGMの AudioObject
        /// </summary>
        public AudioObject CurrentBGM
        {
            get
            {
                if (this.bgmStack.IsEmpty())
                {
                    return null;
                }

                return this.bgmStack.Peek();
            }
        }

        // BGM を停止する.
        public IAction StopBGM(float fade = 1.0f)
        {
            // Returns the processor as an IAction so a caller can wait for the fade and stop to
            // complete.
            CoroutineProcessor processor = new CoroutineProcessor(StopBGMProcess(fade));
            return processor;
        }

        IEnumerable<IAction> StopBGMProcess(float fade)
        {
            if (bgmStack.IsEmpty())
            {
                yield break;
            }

            AudioObject bgm = bgmStack.Peek();
            // Fades the top track's volume linearly from its current value to 0 over fade seconds,
            // then stops and pops it.
            yield return new Interpolation<float>(bgm.volume, 0.0f, fade, InterpolationAlgorithms.FloatLerp, t => bgm.volume = t);

            bgmStack.Peek().Stop();
            bgmStack.Pop();
        }

        // SE を再生する.
        public IAudioSourceHandle PlaySE(string key)
        {
            if (audioClips.ContainsKey(key) == false)
            {
                throw new KeyNotFoundException(key + " はサウンドマネージャに登録されていません.");
            }

            Parameter parameter = audioClips[key];

            SEParameter seParameter = (SEParameter)parameter;
        
            // Uses the registered clip, volume list, mixer group name and loop flag for this key.
            return PlaySE(key, parameter.audioClip, seParameter.volume, seParameter.mixer, seParameter.loop);
        }

        // SE を再生する
        public IAudioSourceHandle PlaySE(string key, AudioClip clip, List<float> volume, string mixer = null, bool isLoop = false)
        {
            if (Mute)
            {
                return null;
            }

            IAudioSourceHandle result = null;

            // Looping SEs go through Play, which assigns the clip to the source and calls Play;
            // non-looping ones go through PlayOneShot.
            if (isLoop == true)
            {
                result = Play( key, clip, true, 0, volume);
            }
            else
            {
                result = PlayOneShot(key, clip, volume);
            }

            if (result != null &&
                string.IsNullOrEmpty(mixer) == false)
            {
                // The mixer name must match a group found in MainMixer, otherwise the indexer
                // throws KeyNotFoundException.
                result.outputAudioMixerGroup = this.m_audioGruops[mixer];
            }

            return result;
        }

        // 再生停止.
        public ITask Stop( string key, float fadeout = 1.0f)
        {
            Node node = GetNode(key);

            if (node == null)
            {
                return null;
            }

            // The node's current task is cancelled before a StopAction fading over fadeout seconds
            // replaces it.
            CancelTask(node.task);
            node.task = new StopAction(node.handle, fadeout);

            return node.task;
        }

        // 再生停止.
        public ITask Stop( IAudioSourceHandle _handle, float fadeout = 1.0f)
        {
            Node node = GetNode(_handle);

            if (node == null)
            {
                return null;
            }

            CancelTask(node.task);
            node.task = new StopAction(node.handle, fadeout);

            return node.task;
        }

        // ポーズを行い、処理の終了時点で、再生中であればポーズ状態にして戻す.
        public ITask Pause(IAudioSourceHandle _handle, float fadeout = 1.0f)
        {
            Node node = GetNode(_handle);

            if ( node == null )
            {
                return null;
            }

            // SoundFadeoutWithPause takes over the node's task; unlike Stop and Resume, the
            // previous task is not cancelled here.
            node.task = new SoundFadeoutWithPause(node.handle, fadeout);

            return node.task;
        }

        // 指定された KEY の SE が再生中かどうか.
        public bool IsPlaying(string key)
        {
            Node node = GetNode(key);

            // True only when a node with this key exists and its VolumeInfo still counts at least
            // one playing instance.
            return ( node != null && 0 < node.volumeInfo.PlayingCount);
        }

        // サウンドをミュートにするかどうか.
        public bool Mute
        {
            get
            {
                return isMute;
            }
            set
            {
                isMute = value;
            }
        }

        // 再生する.
        private IAudioSourceHandle Play(string key, AudioClip clip, bool loop, float fadeTime, List<float> volumes)
        {
            // Lookup is by clip, so a repeat request for a clip already in use layers a one-shot
            // onto the existing source instead of taking a new one.
            Node node = GetNode(clip);

            if ( node != null)
            {// 再生済み.
                // Refused when the clip already started this frame (the flag is reset by
                // VolumeInfo.Update in LateUpdate) or when every volume slot is busy. With volumes
                // {1.0, 0.6}, the first call plays at 1.0, a call in a later frame plays at 0.6,
                // and a third while both still run returns null.
                if (node.volumeInfo.IsPlayedCurrentFrame == true)
                {
                    return null;
                }

                if (node.volumeInfo.MaxNum <= node.volumeInfo.PlayingCount)
                {
                    return null;
                }

                node.volumeInfo.Add(clip.length);

                if (node.task != null)
                {
                    node.task.Cancel();
                }

                var volume = node.volumeInfo.CurrentVolume;
                node.handle.AudioSorce.PlayOneShot(clip, volume);
                node.handle.UpdateOneShotEndTime(clip);

                return node.handle;
            }

            // Returns null when every pooled source is taken.
            AudioSource asource = GetUnusedAudioSource();

            if (asource == null)
            {
                return null;
            }

            // A fresh VolumeInfo takes its first slot, so the new source starts at the first
            // volume in the list.
            var volumeInfo = new VolumeInfo(volumes);
            volumeInfo.Add(clip.length);

            asource.volume = volumeInfo.CurrentVolume;
            asource.clip = clip;
            asource.Play();

            AudioSourceHandle handle = new AudioSourceHandle(asource, clip);
            node = new Node( key, handle, null, volumeInfo );

            handle.loop = loop;     // ループ設定も必要. HACK: fadeTime の兼ね合いで、ループ時の挙動が怪しくなるので先にフラグ設定.
            handle.isOneShot = false;
            playingList.Add(node);

            return handle;
        }

        // ハンドルの音声クリップを遅延再生する.
        public IAudioSourceHandle PlayDelayed(IAudioSourceHandle handle, bool loop = false, float delay = 0.0f)
        {
            // A free source is required even when the handle already has a node, so a full pool
            // returns null in both cases.
            AudioSource audioSource = GetUnusedAudioSource();

            if (audioSource == null)
            {
                return null;
            }

            Node node = GetNode(handle);

            if (node == null)
            {
                // An unknown handle is treated as a request to play its clip on a new source.
                return PlayDelayed(handle.clip, loop, delay);
            }
            else
            {
                // 早送りした分と、AudioClip の差分を遅延時間に反映する必要はない.
                // マルチプル再生に対応すると、どの要素を早送りするか分からないので、clip を決め打ちにしている.
                node.handle.AudioSorce.clip = handle.clip;
                node.handle.AudioSorce.PlayDelayed(delay);
                handle.loop = loop;
                return handle;
            }
        }

        // Pauseしていた音声を再生する
        public void Play(IAudioSourceHandle _handle, bool isLoop = false, float fadein = 1.0f)
        {
            Node node = GetNode(_handle);

            if ( node == null)
            {
                return;
            }

            // Nodes without VolumeInfo play at full volume; with a positive fadein the source
            // starts silent and SoundFadeIn raises it to that volume.
            var volume = (node.volumeInfo != null) ? node.volumeInfo.CurrentVolume : 1.0f;
            node.handle.volume = (0.0f < fadein) ? 0.0f : volume;
            node.handle.loop = isLoop;
            node.handle.AudioSorce.Play();

            if (0 < fadein)
            {
                node.task = new SoundFadeIn(node.handle, fadein, volume);
            }
        }

        // Pauseしていたものを再生状態にする
        public ITask Resume(IAudioSourceHandle _handle, float fadein = 1.0f)
        {
            Node node = GetNode(_handle);

            if (node == null)
            {
                return null;
            }

            // Cancels the current task, unpauses the source, then fades it back in to the
            // VolumeInfo volume, or to 1.0 when the node has none.
            CancelTask(node.task);
            node.handle.AudioSorce.UnPause();

            var volume = (node.volumeInfo != null) ? node.volumeInfo.CurrentVolume : 1.0f;

            node.task = new SoundFadeIn(node.handle, fadein, volume);

            return node.task;
        }

        // Pauseしていたものを再生状態にする
        public ITask Resume(string key, float fadein = 1.0f)
        {
            Node node = GetNode(key);

            if (node == null)
            {
                return null;
            }

            CancelTask(node.task);
            node.handle.AudioSorce.UnPause();

            var volume = ( node.volumeInfo != null) ? node.volumeInfo.CurrentVolume : 1.0f;

            node.task = new SoundFadeIn(node.handle, fadein, volume);

            return node.task;
        }

        // 早送りした音声クリップを再生
        public IAudioSourceHandle PlayDelayed(AudioClip clip, bool loop = false, float delay = 0.0f)
        {
            AudioSource audioSource = GetUnusedAudioSource();

            if (audioSource == null)
            {
                return null;
            }

            audioSource.clip = clip;
            audioSource.volume = 1.0f;
            audioSource.PlayDelayed(delay);
            AudioSourceHandle handle = new AudioSourceHandle(audioSource, clip);
            // The node gets an empty key and no VolumeInfo, so only its handle can find it, and
            // its volume is never counted down.
            Node node = new Node(string.Empty, handle, null, null);

            handle.loop = loop;     // ループ設定も必要. HACK: fadeTime の兼ね合いで、ループ時の挙動が怪しくなるので先にフラグ設定.
            playingList.Add(node);
            audioSource.volume = 1.0f;

            return handle;
        }

        // ミキサーのスナップショットへ遷移する
        public void TransitionSnapShot(string snapShotName, float timeToReach)
        {
            var snapShot = this.mixer.FindSnapshot(snapShotName);

            // An unknown snapshot name is ignored.
            if (snapShot != null)
            {
                snapShot.TransitionTo(timeToReach);
            }
        }

        // Masterのボリュームを更新する
        public float MasterVolume
        {
            set
            {
                // The clamped value is mapped linearly to decibels between -80 and 0, so 0.5
                // becomes -40; the mixer must expose a parameter named "MasterVolume".
                var v = Utility.Clamp( value, 0.0f, 1.0f);
                AudioController.Instance.Volume = v;

                mixer.SetFloat("MasterVolume", Mathf.Lerp(-80.0f, 0f, v));
            }
        }

        // ループなしの再生
        private IAudioSourceHandle PlayOneShot(string key, AudioClip clip, List<float> volumes)
        {
            // Same limits as Play, but the new source plays its clip through PlayOneShot with
            // source volume 1.0, and the end time of the clip is recorded on the handle.
            Node node = GetNode(clip);
      
            if (node != null)
            {// 再生済み.
                if (node.volumeInfo.IsPlayedCurrentFrame == true)
                {
                    return null;
                }

                if (node.volumeInfo.MaxNum <= node.volumeInfo.PlayingCount)
                {
                    return null;
                }

                node.volumeInfo.Add(clip.length);

                if (node.task != null)
                {
                    node.task.Cancel();
                }

                var volume = node.volumeInfo.CurrentVolume;
                node.handle.AudioSorce.PlayOneShot(clip, volume);
                node.handle.UpdateOneShotEndTime(clip);
                return node.handle;
            }

            AudioSource asource = GetUnusedAudioSource();

            if (asource == null)
            {
                return null;
            }

            var volumeInfo = new VolumeInfo(volumes);
            volumeInfo.Add(clip.length);

            asource.volume = 1.0f;
            asource.clip = clip;
            asource.PlayOneShot(clip, volumeInfo.CurrentVolume);

            AudioSourceHandle handle = new AudioSourceHandle(asource, clip);
            node = new Node(key, handle, null, volumeInfo);
            playingList.Add(node);
            node.handle.UpdateOneShotEndTime(clip);

            return node.handle;
        }

        // タスクをキャンセル
        private void CancelTask(ITask task)
        {
            // Only tasks that have not finished yet are cancelled.
            if (task != null && task.IsFinished == false)
            {
                task.Cancel();
                task = null;
            }
        }

        // 使われてない音声ソースを取得
        private AudioSource GetUnusedAudioSource()
        {
            // Returns the first pooled source that no node refers to, checking the whole playing
            // list for each source.
            foreach (var source in this.audioSourceList)
            {
                var node = playingList.SingleOrDefault(item => item.handle.AudioSorce == source);

                if (node == null)
                {
                    return source;
                }
            }

            return null;
        }

        // ハンドルを指定して取り出す.
        private Node GetNode(IAudioSourceHandle _handle)
        {
            if (_handle == null)
            {
                return null;
            }

            // The cast throws InvalidCastException if the handle is not an AudioSourceHandle.
            AudioSourceHandle handle = (AudioSourceHandle)_handle;
            var node = playingList.SingleOrDefault(item => item.handle == handle);
            return node;
        }

        // キーを指定して取り出す.
        private Node GetNode(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            // SingleOrDefault throws InvalidOperationException if two playing nodes share a key;
            // an empty key always gives null.
            var node = playingList.SingleOrDefault(item => (item.key == key));
            return node;
        }

        // 音声クリップを指定して取り出す.
        private Node GetNode(AudioClip clip)
        {
            if (clip == null)
            {
                return null;
            }

            // Unlike the other lookups this takes the first match, so clips shared by several
            // nodes do not throw.
            var node = playingList.FirstOrDefault(item => (item.handle.clip == clip));
            return node;
        }

        // 並行再生用 AudioSource のリストを作成する.
        private void CreateAudioSourceList()
        {
            this.audioSourceList = new List<AudioSource>(m_audiosourceNum);

            for (int i = 0; i < this.m_audiosourceNum; ++i)
            {
                // Every pooled source is added to this same GameObject.
                AudioSource audioSource = gameObject.AddComponent<AudioSource>();
                audioSourceList.Add(audioSource);
            }
        }
    }
}
