using System.Collections.Generic;
using Priratix;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

namespace Forest.Tests
{
    public class UiServiceTests
    {
        static Transform DialogWindow { get { return MessageDialog.Instance.transform.Find("window"); } }

        static void Tap(string path) { DialogWindow.Find(path).GetComponent<Button>().onClick.Invoke(); }

        [Fact]
        public void DialogShowsTheMessageWithItsMacrosAndAnswersTheTappedButton()
        {
            TestHost.Run(Dialogs);
        }

        IEnumerable<IAction> Dialogs(Scene scene)
        {
            foreach (var step in TestHost.LoadData(scene)) { yield return step; }
            yield return MessageDialog.Instance.Setup();
            var dialog = MessageDialog.Open("release_next_level", "第1章", "1-2 小道");
            Assert.True(SoundManager.Instance.IsPlaying("open"));
            yield return null;
            Assert.Equal("第1章\n「1-2 小道」が開放されました。", DialogWindow.Find("body").GetComponent<UnityEngine.UI.Text>().text);
            Assert.Equal("OK", DialogWindow.Find("buttons/button0/text").GetComponent<UnityEngine.UI.Text>().text);
            Assert.False(DialogWindow.Find("buttons/button1").gameObject.activeSelf);
            Assert.False(dialog.IsFinished);
            Tap("buttons/button0");
            Assert.True(dialog.IsFinished);
            Assert.Equal(0, dialog.Result);

            var question = MessageDialog.Open("shop_jump");
            Tap("buttons/button1");
            Assert.Equal(MessageDialog.ResultType.No, question.Result);
            Assert.False(MessageDialog.Instance.gameObject.activeSelf);
        }

        [Fact]
        public void FadeAndThrobberReachTheirStatesInTheirTime()
        {
            TestHost.Run(FadeAndThrobber);
        }

        IEnumerable<IAction> FadeAndThrobber(Scene scene)
        {
            var material = Fade.Instance.GetComponent<Image>().material;
            yield return Fade.Instance.Begin(Color.clear, Color.clear, 0f);
            yield return null;
            var begin = Time.time;
            yield return Fade.Out(Color.black, 0.3f);
            Assert.InRange(Time.time - begin, 0.29f, 0.4f);
            Assert.Equal(Color.black, material.color);
            yield return Fade.In(0.3f);
            Assert.Equal(0f, material.color.a);

            var throbber = Throbber.Instance;
            Assert.False(throbber.gameObject.activeSelf);
            yield return throbber.Open(0.2f);
            Assert.True(throbber.gameObject.activeSelf);
            Assert.Equal(1f, throbber.GetComponent<CanvasGroup>().alpha);
            yield return throbber.Close();
            Assert.False(throbber.gameObject.activeSelf);
        }

        class ClipOwner : Scene
        {
            public override string Name { get { return "ClipOwner"; } }

            protected override IEnumerable<IAction> Main()
            {
                SoundManager.Instance.AppendSEAudio(this, "hit", AudioClip.Create("hit", 44100, 1, 44100, false), new List<float> { 1f }, "SE");
                SoundManager.Instance.AppendBGMAudio(this, "home", null, AudioClip.Create("home_loop", 44100, 1, 44100, false), 0.8f);
                yield return null;
            }
        }

        [Fact]
        public void SoundEffectsTakeTheirVolumesInTurnAndStayWhenAnotherSceneLoadsThemToo()
        {
            TestHost.Run(SoundEffects);
        }

        IEnumerable<IAction> SoundEffects(Scene scene)
        {
            var sound = SoundManager.Instance;
            var clip = AudioClip.Create("hit", 44100, 1, 44100, false);
            sound.AppendSEAudio(scene, "hit", clip, new List<float> { 1f, 0.5f }, "SE");
            var first = (AudioSourceHandle)sound.PlaySE("hit");
            Assert.Equal(1f, first.AudioSorce.lastOneShotVolume);
            Assert.Equal("SE", first.AudioSorce.outputAudioMixerGroup.name);
            Assert.Null(sound.PlaySE("hit"));
            yield return null;
            var second = (AudioSourceHandle)sound.PlaySE("hit");
            Assert.Equal(0.5f, second.AudioSorce.lastOneShotVolume);
            yield return null;
            Assert.Null(sound.PlaySE("hit"));
            Assert.True(sound.IsPlaying("hit"));
            yield return new Timer(1.1f);
            Assert.False(sound.IsPlaying("hit"));
            Assert.NotNull(sound.PlaySE("hit"));

            sound.Mute = true;
            yield return null;
            Assert.Null(sound.PlaySE("hit"));
            sound.Mute = false;

            yield return new ClipOwner();
            yield return new Timer(1.1f);
            Assert.NotNull(sound.PlaySE("hit"));
        }

        [Fact]
        public void MusicStacksFadesOutAndFollowsTheMasterVolume()
        {
            TestHost.Run(Music);
        }

        IEnumerable<IAction> Music(Scene scene)
        {
            yield return scene.LoadAssetBundle("bgm");
            var controller = scene.LoadAsset<GameObject>("bgm", "AudioController");
            yield return controller;
            scene.InstantiateGameObject(controller.Result, null);
            var sound = SoundManager.Instance;
            var home = AudioClip.Create("home_loop", 44100, 1, 44100, false);
            var intro = AudioClip.Create("boss_intro", 22050, 1, 44100, false);
            var boss = AudioClip.Create("boss_loop", 44100, 1, 44100, false);
            sound.AppendBGMAudio(scene, "home", null, home, 0.8f);
            sound.AppendBGMAudio(scene, "boss", intro, boss, 0.6f);
            sound.PlayBGM("home");
            Assert.Equal(0.8f, sound.CurrentBGM.volume);
            sound.PlayBGM("boss");
            yield return null;
            Assert.Equal(intro, sound.CurrentBGM.currentClip);
            yield return new Timer(0.6f);
            Assert.Equal(boss, sound.CurrentBGM.currentClip);
            Assert.True(sound.CurrentBGM.IsPlaying());

            var begin = Time.time;
            yield return sound.StopBGM(0.5f);
            Assert.InRange(Time.time - begin, 0.49f, 0.6f);
            Assert.Equal(home, sound.CurrentBGM.currentClip);

            // another scene loads the same music while this one keeps it
            yield return new ClipOwner();
            sound.PlayBGM("home");
            Assert.Equal(home, sound.CurrentBGM.currentClip);

            sound.MasterVolume = 0.5f;
            float db;
            Assert.True(Resources.Load<AudioMixer>("MainMixer").GetFloat("MasterVolume", out db));
            Assert.Equal(-40f, db);
            Assert.Equal(0.5f, AudioController.Instance.Volume);
        }
    }
}
