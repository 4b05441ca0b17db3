/*
 * Lets the player drag the foreground window by holding the left mouse button on a UI graphic. The
 * pointer handlers set a shared static flag, Update calls DragWindow each frame while that flag is
 * set, and DragWindow hands the move to Windows.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(UnityEngine.UI.Graphic))]
public class WindowMoveHandler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
        /// <summary>
        /// Static, so all instances share one flag, and any instance's Update drags while it is
        /// true.
        /// </summary>
        private static bool isDrag = false;

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern bool ReleaseCapture();
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern bool SendMessage(System.IntPtr hwnd, int wMsg, int wParam, int lParam);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern System.IntPtr GetForegroundWindow();

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData) {
                // Unity reports the left mouse button as pointerId -1, so other buttons and
                // touches clear the flag.
                isDrag = eventData.pointerId == -1;
        }

        void IPointerExitHandler.OnPointerExit(PointerEventData eventData) {
                isDrag = false;
        }

        void IPointerUpHandler.OnPointerUp(PointerEventData eventData) {
                isDrag = !(eventData.pointerId == -1);
        }

        private void Update()
        {
                // In the editor, the foreground window is the editor itself, so no drag happens
                // there.
                if (Application.isEditor) return;
                if (isDrag) {
                        DragWindow();
                }
        }


        /// <summary>
        /// 鼠标拖动改变位置的方法
        /// </summary>
        public static void DragWindow()
        {
                // Frees the mouse from the current capture so the next message can start a move.
                ReleaseCapture();
                var windowHandle = GetForegroundWindow();
                const int WM_NCLBUTTONDOWN = 0xA1;
                const int HT_CAPTION = 0x2;
                
                // A left-button press on the caption area makes Windows treat the click as a
                // title-bar grab and move the window with the mouse.
                SendMessage(windowHandle, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
                const int WM_MOUSEMOVE = 0x0200;
                SendMessage(windowHandle, WM_MOUSEMOVE, 0, 0);
        }



}
