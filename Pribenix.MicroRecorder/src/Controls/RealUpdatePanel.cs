using System.Drawing;
using System;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
namespace Pribenix.MicroRecorder.Controls {
    public class RealUpdatePanel : Panel    {
        
        public RealUpdatePanel() {
            DoubleBuffered = true;
        }

        private byte[] _buffer = new byte[4096];
        private int _arrayOffset;
        private int _totalSeconds;
        private int _cursorPosition;
        uint color = (uint)ColorTranslator.ToWin32(Color.LawnGreen);
        uint cursorColor = (uint)ColorTranslator.ToWin32(Color.OrangeRed);

        [DllImport("gdi32.dll", EntryPoint = "LineTo")]
        private static extern bool LineTo(IntPtr hdc, int nXEnd, int nYEnd);

        [DllImport("gdi32.dll", EntryPoint = "MoveToEx")]
        private static extern bool MoveToEx(IntPtr hdc, int X, int Y, IntPtr lpPoint);

        [DllImport("gdi32.dll", EntryPoint = "CreatePen")]
        private static extern IntPtr CreatePen(Extensions.PenStyle fnPenStyle, int nWidth, uint crColor);
 
        [DllImport("gdi32.dll", EntryPoint = "SelectObject")] 
        public static extern IntPtr SelectObject([In] IntPtr hdc, [In] IntPtr hgdiobj);  
 
        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")] 
        public static extern IntPtr DeleteObject([In] IntPtr hdc);

        public void DrawUpdateWaveform(byte nextVal) {
            // The visible window is capped by both the panel width and the buffer size.
            int w = Math.Min(Width, _buffer.Length-1);
            // Once the window is full, the buffer shifts left by one so the newest value goes in
            // at the right edge and the display scrolls.
            if (_arrayOffset>w) {
                _arrayOffset = w;
                byte[] tempA = new byte[4096];
                Array.Copy(_buffer, 1, tempA, 0, _buffer.Length - 1);
                _buffer = tempA;
            }
            _buffer[_arrayOffset] = nextVal;
            _arrayOffset++;
            Refresh();
        }

        public void SetRecordTimeInSeconds(int seconds) {
            _totalSeconds = seconds;
        }


        public void DrawUpdateCursorPosition(int seconds, bool doUpdate = false) {
            if (_totalSeconds == 0) return;
            _cursorPosition = seconds;
            if (doUpdate) Refresh();
        }

        public void ChangeWaveColor(Color newColor) {
            color = (uint)ColorTranslator.ToWin32(newColor);
        }

        protected override void OnPaintBackground(PaintEventArgs e) {
            base.OnPaintBackground(e);

            // Drawing goes through GDI pens on the raw HDC; each pen is put back and deleted
            // before ReleaseHdc so no GDI handle leaks.
            IntPtr hDC = e.Graphics.GetHdc();
            IntPtr golden = CreatePen(Extensions.PenStyle.PS_SOLID, 1, color);
            IntPtr oldPen = SelectObject(hDC, golden);
            DrawWaveform(hDC);
            SelectObject(hDC, oldPen);
            DeleteObject(golden);

            if (_totalSeconds > 0) {
                IntPtr golden2 = CreatePen(Extensions.PenStyle.PS_SOLID, 1, cursorColor);
                IntPtr oldPen2 = SelectObject(hDC, golden2);
                DrawCursor(hDC);
                SelectObject(hDC, oldPen2);
                DeleteObject(golden2);
            }
            e.Graphics.ReleaseHdc(hDC);
        }

        private void DrawCursor(IntPtr pTarget) {
            // Maps elapsed seconds to pixels; for example, 30 of 120 seconds on a 400-pixel panel
            // gives X = 100.
            int X = (int)((float)_cursorPosition / (float)_totalSeconds * Width);
            if (X > Width) return;
            MoveToEx(pTarget, X, 0, IntPtr.Zero);
            LineTo(pTarget, X, Height);
            MoveToEx(pTarget, X+1, 0, IntPtr.Zero);
            LineTo(pTarget, X + 1, Height);
        }

        private void DrawWaveform(IntPtr DC) {
            int yOffset = 0;
            for (int i = 0; i < _buffer.Length; i++) {
                if (yOffset > Width) return;

                // Byte 255 fills the full height, and the line is centred vertically.
                int height = (int)((Height) * (_buffer[i] / 255.0f));
                int y1 = Height / 2 + 1 - height / 2;
                int y2 = Height / 2 - 1 + height / 2;

                MoveToEx(DC, yOffset, y1, IntPtr.Zero);
                LineTo(DC, yOffset, y2);
                yOffset += 1;
            }
        }

        internal void LoadWaveform(string _fileName) {
            // The waveform data sits next to the audio file under the same name with a .wd
            // extension.
            string wfFile = Path.ChangeExtension(_fileName, ".wd");
            _arrayOffset = 0;
            if (!File.Exists(wfFile)) {
                Array.Clear(_buffer, 0, _buffer.Length - 1);
                Refresh();
                return;
            }
            _waveform = File.ReadAllBytes(wfFile);
            // Hooking Resize re-scales the data to each new width; DetachWaveform removes this
            // handler.
            Resize += RealUpdatePanel_Resize;
            ScaleBuffer();
            Refresh();
        }

        internal void DetachWaveform() {
            Resize -= RealUpdatePanel_Resize;
            Array.Clear(_buffer, 0, _buffer.Length);
            _arrayOffset = 0;
            Refresh();
        }

        void RealUpdatePanel_Resize(object sender, EventArgs e) {
            ScaleBuffer();
            Refresh();
        }

        internal void ScaleBuffer() {
            // The scale is source bytes per pixel; for example, 1000 bytes on 400 pixels gives
            // 2.5, so pixels are averaged.
            float scale = (float)_waveform.Length / Width;
            if (scale > 1) DoUpscale(scale);
                else DoDownscale(scale);
        }

        private void DoDownscale(float scale) {
            // Each source byte fills 1/scale pixels; the fractional parts add up in frac_wf and
            // give an extra pixel once they reach a whole one. Pixels past the buffer are not kept.
            int fixed_wf = (int)(1f / scale);
            float frac_wf = 0;
            int j=0;
            for (int i = 0; i < _waveform.Length; i++) {
                frac_wf += (1f / scale) % 1f;
                for (int k = j; k < j+fixed_wf+(int)frac_wf; k++) {
                    if (k < Math.Min(Width, _buffer.Length))
                        _buffer[k] = _waveform[i];
                }
                j+= fixed_wf + (int)frac_wf;
                if (frac_wf >= 1) frac_wf %= 1f;
                
            }
        }

        private void DoUpscale(float scale) {
            // Each pixel averages the whole part of scale in source bytes, plus one extra byte
            // whenever the fractional carry reaches 1; for example, a scale of 2.5 alternates 2
            // and 3 bytes. Pixels past the buffer are not kept.
            int fixed_wf = (int)(scale - (scale % 1f));
            float frac_wf = 0;
            int j = 0;
            for (int i = 0; i < Math.Min(Width, _buffer.Length); i++) {
                float c = 0;
                frac_wf += scale % 1f;
                int cc0 = 0;
                for (int k = j; k < j + fixed_wf + (int)frac_wf; k++) {
                    if (k < _waveform.Length) {
                        c += _waveform[k];
                        cc0++;
                    }
                }
                j += fixed_wf + (int)frac_wf;
                // With no source bytes left in range, cc0 is 0 and c becomes NaN before the cast.
                c /= cc0;
                _buffer[i] = (byte)c;
                if (frac_wf >= 1) frac_wf %= 1f;

            }
            
        }


        internal void ResetWaveForm() {
            Array.Clear(_buffer, 0, _buffer.Length);
            _arrayOffset = 0;
            Refresh();
        }

        private byte[] _waveform;
    }
}
