/*
 * Caches sound resources as a list of ResSndItem and plays them while animating the page's
 * characters. Load returns the cached item whose Match accepts the key, or builds a new one and
 * keeps it only if it produced data. Each speak method starts playback through the subclass's
 * Speaker and then calls Speak on every page character; the completion callback stops them all
 * before passing the caller's callback to Gbl.Call. Speak chooses a source by text: a cached item,
 * then a resource in GblRes.Parts, then the raw text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace BelsaVo
{
    public abstract class SndDocBase : List<ResSndItem>, IDisposable
    {
        private PageServiceBase page;

        public SndDocBase(PageServiceBase page)
        {
            this.page = page;
        }

        /// <summary>
        /// Disposes every cached item but leaves them in the list.
        /// </summary>
        public void Dispose()
        {
            foreach (var item in this)
            {
                item.Dispose();
            }
        }

        public ResSndItem Load(ResKey rk)
        {
            if (rk == null) return null;
            var si = this.OfType<ResSndItem>().SingleOrDefault(e => e.Match(rk));
            if (si != null) return si;
            si = new ResSndItem();
            si.Construct(rk);
            // Items whose Construct yields no data are not cached, so a later Load of the same key
            // tries again.
            if (si.Data == null) return null;
            this.Add(si);
            return si;
        }

        public void LoadMultiple(ResKey rkm)
        {
            // Loads each element FromMultiple expands the key into; the results, including nulls,
            // are dropped.
            foreach (ResElm rs in ResElm.FromMultiple(rkm))
            {
                Load(rs);
            }
        }

        public abstract ISndPlayer Speaker { get; }

        public void SpeakItem(ResSndItem sndItem, Action callback = null)
        {
            Speaker.Play(sndItem, () =>
            {
                foreach (var item in this.page.Charactors)
                {
                    item.Stop();
                }
                Gbl.Call(callback);

            });
            // Characters start speaking once playback has begun; the completion callback above
            // stops them.
            foreach (var item in this.page.Charactors)
            {
                item.Speak();
            }
        }

        public void SpeakText(string txt, Action callback = null)
        {
            Speaker.PlayText(txt, () =>
            {
                foreach (var item in this.page.Charactors)
                {
                    item.Stop();
                }
                Gbl.Call(callback);

            });
            foreach (var item in this.page.Charactors)
            {
                item.Speak();
            }
        }

        public void SpeakRK(ResKey rk, Action callback = null)
        {
            var si = this.Load(rk);
            SpeakItem(si, () =>
            {
                foreach (var item in this.page.Charactors)
                {
                    item.Stop();
                }
                Gbl.Call(callback);

            });
            foreach (var item in this.page.Charactors)
            {
                item.Speak();
            }
            // When the resource names a character, its text also goes to the message UI as
            // "[character]text".
            if (si?.ResElm != null && si.ResElm.HasAttr("Charactor"))
            {
                var msg = "[" + si.ResElm.Attr("Charactor") + "]" + si.ResElm.Text;
                this.page.MessageUI.Display(msg);
            }
        }

        public virtual void Speak(string txt, Action callback = null)
        {
            var si = this.OfType<ResSndItem>().SingleOrDefault(e => e.ResElm != null && e.ResElm.Attr("Text") == txt);
            if (si != null)
            {
                SpeakItem(si, callback);
                return;
            }
            ResElm rs;
            foreach (var byts in GblRes.Parts)
            {
                rs = byts.FirstOrDefault(r => r.Attr("Text") == txt);
                if (rs != null)
                {
                    this.SpeakRK(rs, callback);
                    return;
                }
            }
            this.SpeakText(txt, callback);
        }
    }
}
