/*
 * Base for routed pages that gives each instance a five-character random URL segment and a
 * two-event leave sequence. TaskToExecute has the router's current page raise NavigatingFrom with
 * the destination type. A handler can set CancelNavigation, which ends the sequence, or attach a
 * task that is then awaited. After that, the current page raises NavigatedFrom.
 */
using System;
using System.Threading.Tasks;
using ReactiveUI;

namespace Views {
    public partial class PageViewModel : ReactiveUI.ReactiveObject, ReactiveUI.IRoutableViewModel, Splat.IEnableLogger {
        // routing 정의
        public string UrlPathSegment { get; set; } = System.Guid.NewGuid().ToString().Substring(0, 5);
        public ReactiveUI.IScreen HostScreen { get; set; }
        public Task LeaveForAsync(Type destinationPageViewModelType) => TaskToExecute(destinationPageViewModelType);
        // 이전 화면의 VM을 가져옵니다.
        protected async Task TaskToExecute(Type destinationPageViewModelType) {
            // The current view model is read again after the await, so NavigatedFrom goes to
            // whichever page is current by then.
            if ((HostScreen.Router.GetCurrentViewModel() as PageViewModel)?.RaiseNavigatingFrom(destinationPageViewModelType) is { } navigationEvent) {
                if (navigationEvent.CancelNavigation) return;
                if (navigationEvent.TaskToExecute != null) await navigationEvent.TaskToExecute;
            }
            (HostScreen.Router.GetCurrentViewModel() as PageViewModel)?.RaiseNavigatedFrom();
        }

        // 네비게이션 호출되기
        // ReSharper disable once InconsistentNaming
        public EventHandler<NavigationEvent> NavigatingFrom;
        // ReSharper disable once InconsistentNaming
        public EventHandler NavigatedFrom;
        public void RaiseNavigatedFrom()
        {
            if (NavigatedFrom != null) // null 체크
            {
                if (NavigatedFrom.GetInvocationList().Length < 1) return;
            }
            // 핸들러가 연결되어 있는지 확인하고 호출
            NavigatedFrom?.Invoke(null, EventArgs.Empty);
        }
        // ReSharper disable once InconsistentNaming
        public NavigationEvent? RaiseNavigatingFrom(Type destinationPageViewModelType) {
            if (NavigatingFrom != null) // null 체크
            {
                if (NavigatingFrom.GetInvocationList().Length < 1) return null;
            }
            // All handlers share this one object, so any handler can cancel, and a later handler
            // can replace an earlier handler's task.
            var navigationEvent = new NavigationEvent
            {
                DestinationPageViewModel = destinationPageViewModelType, CancelNavigation = false
            };
            NavigatingFrom?.Invoke(null, navigationEvent);
            // With no handlers attached, this still returns an event with cancel false and no
            // task, so the caller goes on.
            return navigationEvent;
        }
    }

    // 네비게이션 이벤트
    public class NavigationEvent {
        // 목적지
        public Type DestinationPageViewModel { get; set; }
        // 페이지 이동 취소 여부
        public bool CancelNavigation { get; set; }
        // 성공시 왕복 실행할 task
        public Task TaskToExecute { get; set; }
    }
}
