/*
 * A panel that draws byte amplitudes (0–255) as centred vertical lines, one per pixel column, plus
 * an optional two-pixel cursor. _buffer is filled in one of two ways. DrawUpdateWaveform appends
 * live values and scrolls left once the panel is full. LoadWaveform reads the .wd file beside a
 * recording into _waveform, and ScaleBuffer resamples it to the panel width; this is repeated on
 * each Resize until DetachWaveform. Painting uses GDI pens on the HDC inside OnPaintBackground,
 * and the cursor appears only after SetRecordTimeInSeconds sets a nonzero total.
 */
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

        /// <summary>
        /// One byte per pixel column; its length caps the usable width at 4096.
        /// </summary>
        private byte[] _buffer = new byte[4096];
        /// <summary>
        /// Next write index for live values.
        /// </summary>
        private int _arrayOffset;
        private int _totalSeconds;
        private int _cursorPosition;
        uint waveColor = (uint)ColorTranslator.ToWin32(Color.LawnGreen);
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
        public static extern IntPtr DeleteObject([In] IntPtr hObject);

        public void DrawUpdateWaveform(byte nextVal) {
            int w = Math.Min(Width, _buffer.Length-1);
            // Past the last column, the oldest value is dropped and the new one goes in the last
            // slot. For example, at width 300, the 302nd call clamps the offset to 300, shifts,
            // and writes at 300.
            if (_arrayOffset>w) {
                _arrayOffset = w;
                byte[] shifted = new byte[_buffer.Length];
                Array.Copy(_buffer, 1, shifted, 0, _buffer.Length - 1);
                _buffer = shifted;
            }
            _buffer[_arrayOffset] = nextVal;
            _arrayOffset++;
            Refresh();
        }

        public void SetRecordTimeInSeconds(int seconds) {
            _totalSeconds = seconds;
        }


        public void DrawUpdateCursorPosition(int seconds, bool doUpdate = false) {
            // A zero total would divide by zero in DrawCursor, so the position is ignored until a
            // total is set.
            if (_totalSeconds == 0) return;
            _cursorPosition = seconds;
            if (doUpdate) Refresh();
        }

        public void ChangeWaveColor(Color newColor) {
            waveColor = (uint)ColorTranslator.ToWin32(newColor);
        }

        protected override void OnPaintBackground(PaintEventArgs e) {
            base.OnPaintBackground(e);

            IntPtr hDC = e.Graphics.GetHdc();
            IntPtr wavePen = CreatePen(Extensions.PenStyle.PS_SOLID, 1, waveColor);
            // The old pen is selected back before DeleteObject, because a pen still selected into
            // the DC should not be deleted.
            IntPtr oldPen = SelectObject(hDC, wavePen);
            DrawWaveform(hDC);
            SelectObject(hDC, oldPen);
            DeleteObject(wavePen);

            if (_totalSeconds > 0) {
                IntPtr cursorPen = CreatePen(Extensions.PenStyle.PS_SOLID, 1, cursorColor);
                oldPen = SelectObject(hDC, cursorPen);
                DrawCursor(hDC);
                SelectObject(hDC, oldPen);
                DeleteObject(cursorPen);
            }
            e.Graphics.ReleaseHdc(hDC);
        }

        private void DrawCursor(IntPtr hDC) {
            // Maps elapsed seconds to pixels; for example, 30 of 120 seconds on a 400-pixel panel
            // gives x = 100.
            int x = (int)((float)_cursorPosition / _totalSeconds * Width);
            // A position past the total would land beyond the panel and is not drawn.
            if (x > Width) return;
            MoveToEx(hDC, x, 0, IntPtr.Zero);
            LineTo(hDC, x, Height);
            MoveToEx(hDC, x+1, 0, IntPtr.Zero);
            LineTo(hDC, x + 1, Height);
        }

        private void DrawWaveform(IntPtr hDC) {
            int x = 0;
            for (int i = 0; i < _buffer.Length; i++) {
                // Columns 0 through Width are drawn, so Width + 1 values are used.
                if (x > Width) return;

                // A full 255 spans the whole height. For example, with Height 100 and value 128,
                // height = 50, y1 = 26 and y2 = 74.
                int height = (int)(Height * (_buffer[i] / 255.0f));
                int y1 = Height / 2 + 1 - height / 2;
                int y2 = Height / 2 - 1 + height / 2;

                MoveToEx(hDC, x, y1, IntPtr.Zero);
                LineTo(hDC, x, y2);
                x += 1;
            }
        }

        internal void LoadWaveform(string fileName) {
            // The waveform bytes sit beside the recording under the same name with a .wd
            // extension.
            string wfFile = Path.ChangeExtension(fileName, ".wd");
            _arrayOffset = 0;
            if (!File.Exists(wfFile)) {
                Array.Clear(_buffer, 0, _buffer.Length - 1);
                Refresh();
                return;
            }
            _waveform = File.ReadAllBytes(wfFile);
            // Each call adds the handler again, and DetachWaveform removes one.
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
            // scale is source bytes per pixel. For example, 1000 bytes on 400 pixels gives 2.5,
            // which is averaged down by DoUpscale; a value of 1 or less repeats bytes in
            // DoDownscale.
            float scale = (float)_waveform.Length / Width;
            if (scale > 1) DoUpscale(scale);
                else DoDownscale(scale);
        }

        private void DoDownscale(float scale) {
            // Each source byte fills 1/scale pixels; the fractional parts add up in carry and
            // give an extra pixel once they reach a whole one. Pixels past the buffer are not kept.
            int whole = (int)(1f / scale);
            float carry = 0;
            int j=0;
            for (int i = 0; i < _waveform.Length; i++) {
                // For example, scale 0.4 gives 1/scale = 2.5, whole = 2 and a 0.5 step in carry,
                // so bytes fill 2, 3, 2, 3 pixels.
                carry += (1f / scale) % 1f;
                for (int k = j; k < j+whole+(int)carry; k++) {
                    if (k < Math.Min(Width, _buffer.Length))
                        _buffer[k] = _waveform[i];
                }
                j+= whole + (int)carry;
                if (carry >= 1) carry %= 1f;
                
            }
        }

        private void DoUpscale(float scale) {
            // Each pixel averages the whole part of scale in source bytes, plus one extra byte
            // whenever the fractional carry reaches 1; for example, a scale of 2.5 alternates 2
            // and 3 bytes. Pixels past the buffer are not kept.
            int whole = (int)(scale - (scale % 1f));
            float carry = 0;
            int j = 0;
            for (int i = 0; i < Math.Min(Width, _buffer.Length); i++) {
                float sum = 0;
                carry += scale % 1f;
                int count = 0;
                for (int k = j; k < j + whole + (int)carry; k++) {
                    if (k < _waveform.Length) {
                        sum += _waveform[k];
                        count++;
                    }
                }
                j += whole + (int)carry;
                // With no source bytes left in range, count is 0 and sum becomes NaN before the cast.
                sum /= count;
                _buffer[i] = (byte)sum;
                if (carry >= 1) carry %= 1f;

            }
            
        }


        /// <summary>
        /// Unlike DetachWaveform, the Resize handler stays attached, so a later resize rescales the
        /// loaded waveform into the buffer again.
        /// </summary>
        internal void ResetWaveForm() {
            Array.Clear(_buffer, 0, _buffer.Length);
            _arrayOffset = 0;
            Refresh();
        }

        private byte[] _waveform;
    }
}
