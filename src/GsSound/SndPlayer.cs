/*
 * Plays sound for a page. SndPlayer holds the current SoundItem, forwards stop, pause and resume
 * to it, and also stops or restarts the page's speaking characters. BackgroundSndPlayer loops one
 * music item, and EffectSndPlayer plays short named sounds from the "Effect" group. Sound holds
 * the global mute flag and three volume levels, which are saved to the product config whenever
 * they change. The constructor registers the player with its page, so disposing the page disposes
 * the player.
 */
using System;
using System.ComponentModel;

namespace BelsaVo {
	[ToolboxItem(false)]
	public class SndPlayer : Component, ISndPlayer {
		#region 常规

		public PageMngBase Page { get; private set; }

		public SoundItem Snd { get; set; }

		public bool IsPlaying { get { return Snd != null && Snd.IsPlaying; } }

		public bool IsPaused { get { return Snd != null && Snd.IsPaused; } }

		public virtual void Stop() {
			if(Snd != null) Snd.Stop();
		}

		public virtual void Pause() {
			// Pause only takes effect on a sound that is playing. The page's characters are
			// stopped either way.
			if(Snd != null && Snd.IsPlaying) Snd.Pause();
			if(Page != null && !Page.IsDisposed) {
				foreach(ICharactor item in Page.Snd.Charactors) item.Stop();
			}
		}

		public virtual void Resume() {
			if(Snd != null && Snd.IsPaused) Snd.Resume();
			if(Page != null && !Page.IsDisposed) {
				// Resume asks every character on the page to speak again, matching the stop done
				// in Pause.
				foreach(ICharactor item in Page.Snd.Charactors) item.Speak();
			}
		}

		public virtual void Mute() {
			// Applies the current mute state: volume 0 when sound is off, otherwise the speech
			// volume.
			if(Snd != null) Snd.Volume = Sound.SoundOff ? 0 : Sound.SpeechVolume;
		}

		public SndPlayer(PageMngBase page = null) {
			Page = page;
			// Registration adds the player to the page's DisposableItems.
			if(page != null) page.Add(this);
		}

		#endregion

		#region 播放

		public void Play(ResSndItem sndItem, Action callback = null) {
			if(sndItem?.Data != null) {
				// Any sound still playing is stopped before switching, so only one plays per
				// player.
				if(Snd != null && Snd.IsPlaying) Snd.Stop();
				Snd = sndItem.Data;
				Snd.Volume = (Sound.SoundOff ? 0 : Sound.SpeechVolume);
				Snd.Play(callback);
			} else {
				Gbl.Break();
				// With no sound data, the callback still runs about 2 seconds later on the main
				// thread through Mts.Sleep, so the caller's sequence goes on.
				Mts.Sleep(2000, callback ?? (() => { }));
			}
		}

		public void PlayText(string txt, Action callback = null) {
		}

		#endregion

		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);
			if(disposing) {
				if(Snd != null) Snd.Dispose();
			}
		}
	}

	public class BackgroundSndPlayer : SndPlayer {
		public ResSndItem Item;
		public BackgroundSndPlayer(PageMngBase page, ResSndItem item)
			: base(page) {
			Item = item;
		}

		public override void Mute() {
			// Muting stops the music, and unmuting restarts it from the start.
			if(Sound.SoundOff) Stop(); else Play();
		}

		public void Play() {
			if(Sound.SoundOff) return;
			if(Snd != null && Snd.IsPlaying) Snd.Stop();
			if(Item == null || Item.Data == null) return;
			Snd = Item.Data;
			// The volume is scaled and rounded to a multiple of ten. BackgroundVolume 100 gives 5,
			// then 50. BackgroundVolume 30 gives 1.5, which Math.Round takes to 2, then 20.
			Snd.Volume = (int)Math.Round(Sound.BackgroundVolume * 0.05, 0) * 10;
			Snd.Play(null);
			// Looping is switched on after Play has been called.
			Snd.IsLoop = true;
		}
	}

	public class EffectSndPlayer : SndPlayer {
		public EffectSndPlayer(PageMngBase page)
			: base(page) {
		}

		public override void Mute() {
			// Unmuting does not restart an effect. Only muting stops it.
			if(Sound.SoundOff) Stop();
		}

		public void Play(string name) {
			if(Sound.SoundOff) return;
			if(Snd != null && Snd.IsPlaying) Snd.Stop();
			// There are two lookup paths: a page-level cache keyed by ResKey, or the page's SndDoc
			// container.
			if(GblRes2.Is使用新资源方式) {
				Snd = Page.ReadSnd("Effect." + name);
			} else {
				var item = Page.Snd.LoadRk("Effect." + name);
				if(item == null || item.Data == null) return;
				Snd = item.Data;
			}
			// EffectVolume 100 gives 8, then 80. EffectVolume 50 gives 4, then 40.
			Snd.Volume = (int)Math.Round(Sound.EffectVolume * 0.08, 0) * 10;
			Snd.Play(null);
		}

		public void MouseOn() { Play("Ef05MouseOn"); }
		public void Click() { Play("Ef04MouseClick"); }
		public void 点击退出按钮() { Play("Ef11点击退出按钮"); }
		public void Capture() { Play("Ef01Capture"); }
		public void 爆杖声() { Play("Ef06爆杖声"); }
		public void 鼓掌声() { Play("Ef14鼓掌声"); }
		public void 加分() { Play("Ef15加分"); }
		public void 等级升() { Play("Ef10等级升"); }
		public void 得到金币() { Play("Ef08得到金币"); }

		public void 下子() { Play("Ef29下子"); }
		public void 得奖背景音乐() { Play("Ef09得奖背景音乐"); }
		public void 错误提示() { Play("Ef07错误提示"); }
		public void 落子错误提示() { Play("Ef18落子错误提示"); }
		public void 对弈时信息提示() { Play("Ef13对弈时信息提示"); }

		public void 卫兵触发() { Play("Ef28卫兵拦路"); }
		public void 随机事件触发() { Play("Ef25随机事件触发"); }
		/// <summary>
		/// 嘘声 plays the same effect as 卫兵触发.
		/// </summary>
		public void 嘘声() { Play("Ef28卫兵拦路"); }
		public void 转换() { Play("Ef32转换"); }
		public void 燃烧() { Play("Ef20燃烧"); }
		public void 爆炸() { Play("Ef19气球爆炸"); }
		public void 纸碎() { Play("Ef31纸碎"); }
		public void 掉落() { Play("Ef12掉"); }
		public void 闪卡入() { Play("Ef22闪卡入"); }
		public void 闪卡出() { Play("Ef21闪卡出"); }
		public void 贴纸入() { Play("Ef27贴纸入"); }
		public void 贴纸出() { Play("Ef26贴纸出"); }
		public void 手带入() { Play("Ef24手带入"); }
		public void 手带出() { Play("Ef23手带出"); }
		public void 奖状入() { Play("Ef17奖状入"); }
		public void 奖状出() { Play("Ef16奖状出"); }

		public void 抓起棋子() { Play("Ef33抓起棋子"); }
		public void 棋子走动() { Play("Ef34棋子走动"); }
		public void 人物升级() { Play("Ef35升级"); }
		public void 任务完成() { Play("Ef36任务完成"); }
		public void 获得奖励() { Play("Ef37获得奖励"); }
		public void 匹配成功() { Play("Ef38匹配成功"); }
		public void 读秒() { Play("Ef39读秒"); }
		public void 敲击() { Play("Ef40敲击"); }
		public void 获得星() { Play("Ef41星"); }
	}

	public class Sound {
		#region 音量

		/// <summary>
		/// The mute flag is kept in memory only and is not written to config.
		/// </summary>
		public static bool SoundOff { get; set; }

		private static int _SpeechVolume;
		public static int SpeechVolume {
			get { return _SpeechVolume; }
			set {
				// Setting the same value returns early, so the config is written only on a real
				// change.
				if(_SpeechVolume==value) return;
				_SpeechVolume = value;
				Ad.Product.SetConfigValue("SpeechVolume", value.ToString());
			}
		}
		private static int _BackgroundVolume;
		public static int BackgroundVolume {
			get { return _BackgroundVolume; }
			set {
				if(_BackgroundVolume==value) return;
				_BackgroundVolume = value;
				Ad.Product.SetConfigValue("BackgroundVolume", value.ToString());
			}
		}
		private static int _EffectVolume;
		public static int EffectVolume {
			get { return _EffectVolume; }
			set {
				if(_EffectVolume==value) return;
				_EffectVolume = value;
				Ad.Product.SetConfigValue("EffectVolume", value.ToString());
			}
		}

		#endregion

		/// <remarks>声音初始化</remarks>
		public static void Initialise() {
		}

		public static void LoadConfig() {
			// Reads into the backing fields directly, so loading never writes the config back. A
			// missing entry defaults to 100.
			_SpeechVolume = Ad.Product.Config.Int("SpeechVolume", 100);
			_BackgroundVolume = Ad.Product.Config.Int("BackgroundVolume", 100);
			_EffectVolume = Ad.Product.Config.Int("EffectVolume", 100);
		}
	}
}
