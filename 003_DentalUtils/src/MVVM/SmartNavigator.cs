using System.Collections.Concurrent;
using System.Diagnostics;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Linq;
using System.Reflection;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;

namespace Dental.Utils.MVVM;

public class SmartNavigator
{
    public delegate Navigation SelectDefaultNavigationProc();

    public delegate void BeforeNavigatingProc();

    public delegate void AfterNavigatingProc(Type t, object p);

    public delegate Redirect NavigationRedirect(Type t);

    public class Navigation
    {
        public readonly Type Page;
        public readonly object Parameter;
        public object Element;

        public Navigation(Type page, object parameter, object element)
        {
            Page = page;
            Parameter = parameter;
            Element = element;
        }

        public Navigation(Type page, object parameter)
            : this(page, parameter, null)
        {
        }

        [Obsolete("Please, specify the navigation parameter as Null", true)]
        public Navigation(Type page)
            : this(page, null, null)
        {
        }

        public Navigation(object element)
            : this(element.GetType(), null, element)
        {
        }
    }

    public class Redirect
    {
        public readonly bool Allowed;
        public readonly Navigation Navigation;
        public readonly Action SubNavigation;

        public Redirect(bool allowed, Navigation navigation, Action subNavigation = null)
        {
            Allowed = allowed;
            Navigation = navigation;
            SubNavigation = subNavigation;
        }
    }

    static readonly HashSet<object> CurrentPages = new();
    readonly ConcurrentDictionary<IDisposable, bool> _toDispose = new();
    readonly ConcurrentStack<Navigation> _visited = new();
    readonly List<NavigationRedirect> _redirects = new();


    public object CurrentPage { get; private set; }

    public static bool IsDataContextOfCurrentPages(object o)
    {
        return CurrentPages.OfType<FrameworkElement>().Any(p => p.DataContext == o);
    }

    readonly SelectDefaultNavigationProc _selectDefaultNavigation;
    readonly BeforeNavigatingProc _beforeNavigating;
    readonly AfterNavigatingProc _afterNavigating;
    Frame _navigationFrame;
    bool _isFirstNavigation = true;


    public SmartNavigator(SelectDefaultNavigationProc selectDefaultNavigation,
        BeforeNavigatingProc beforeNavigating = null,
        AfterNavigatingProc afterNavigating = null
    )
    {
        _selectDefaultNavigation = selectDefaultNavigation;
        _beforeNavigating = beforeNavigating;
        _afterNavigating = afterNavigating;
    }

    public void AddToBeDisposed(IDisposable me)
    {
        _toDispose.AddOrUpdate(me, true, (_, _) => true);
    }

    void DisposeBeforeNavigation(object exclude = null)
    {
        CurrentSourcePageType = null;
        foreach (IDisposable d in _toDispose.ToArray().Where(p => p.Value).Select(p => p.Key))
        {
            if (_toDispose.TryRemove(d, out var removed))
            {
                if (_visited.ToArray().Any(e => ReferenceEquals(e.Parameter, d)) || ReferenceEquals(exclude, d))
                {
                    _toDispose.AddOrUpdate(d, removed, (_, _) => removed);
                }
                else if (d is not ViewModelBase { DataServiceObject: true })
                {
                    d.Dispose();
                }
            }
        }
    }

    public Type CurrentSourcePageType { get; private set; }

    public Frame NavigationFrame
    {
        get => _navigationFrame;
        set => _navigationFrame = value;
    }

    private Type NavigateInternal(Navigation n, bool pushToVisited)
    {
        Type pageType = n.Page;
        object p = n.Parameter;
        object element = n.Element;

        _beforeNavigating?.Invoke();

        Type oldPageType = CurrentSourcePageType;
        Navigation peek = null;

        if (pageType is null)
        {
            if (element is null)
            {
                if (_visited.TryPeek(out peek))
                {
                    pageType = peek.Page;
                    p = peek.Parameter;
                    element = peek.Element;
                }
            }
            else
            {
                pageType = element.GetType();
            }
        }

        Redirect redir = GetRedirectionType(pageType);
        if (redir is not null)
        {
            if (pushToVisited)
            {
                if (null != pageType)
                {
                    peek = new Navigation(pageType, p, element);
                    PushToVisited(peek);
                }

                pushToVisited = false;
            }

            pageType = redir.Navigation.Page;
            p = redir.Navigation.Parameter;
            element = redir.Navigation.Element;
        }

        bool newNavigation = null != pageType && oldPageType != pageType;
        if (newNavigation)
        {
            DisposeBeforeNavigation(p);
        }

        if (null != pageType)
        {
            if (pushToVisited)
            {
                peek = new Navigation(pageType, p, element);
                PushToVisited(peek);
            }

            if (newNavigation)
            {
                object oldPage = _navigationFrame.Content;
                if (element is null)
                {
#if DEBUG
                    if (oldPage is not null) Debug.WriteLine($"UN  {oldPage.GetType().Name.PadRight(64)}");
#endif
                    if (_navigationFrame.Navigate(pageType, p))
                    {
                        CurrentPage = _navigationFrame.Content;
                        CurrentSourcePageType = _lastRedirectionDst = pageType;
                        if (p is IReturnedTo r)
                        {
                            Task.Run(() => r.OnReturnAsync());
                        }
                    }
                    else
                    {
                        RunningLog.Instance.WriteLine("{0} *** Navigation failed", nameof(SmartNavigator));
                    }
                }
                else
                {
                    try
                    {
                        _navigationFrame.Content = element;
                    }
                    catch
                    {
                        IKeepOnNavigation keep = null;
                        if (element is INavigateBackToInstance)
                        {
                            object dataContext = (element as FrameworkElement)?.DataContext;
                            if (dataContext is IKeepOnNavigation keepDataContext)
                            {
                                keep = keepDataContext;
                            }
                            else
                            {
                                (dataContext as IDisposable)?.Dispose();
                            }
                        }

#if DEBUG
                        if (oldPage is not null) Debug.WriteLine($"UN  {oldPage.GetType().Name.PadRight(64)}");
#endif
                        element = _navigationFrame.Navigate(pageType, p) ? _navigationFrame.Content : null;

                        if (keep is not null)
                        {
                            if (element is FrameworkElement fe)
                            {
                                fe.DataContext = keep;
                                keep.Reset();
                            }
                        }
                    }

#if DEBUG
                    if (element is not null) Debug.WriteLine($"RE  {element.GetType().Name.PadRight(64)}");
#endif

                    CurrentPage = element;
                    CurrentSourcePageType = _lastRedirectionDst = pageType;
                }

                object newPage = _navigationFrame.Content;
                if (!ReferenceEquals(newPage, oldPage))
                {
                    if (oldPage is not null)
                    {
                        _ = CurrentPages.Remove(oldPage);
                    }

                    if (newPage is not null)
                    {
                        _ = CurrentPages.Add(newPage);
                    }
                }
            }
        }

        if (null != pageType && peek is not null)
        {
            Type r = typeof(INavigateBackToInstance);
            if (pageType.GetInterfaces().Contains(r))
            {
                peek.Element = _navigationFrame.Content;
            }
        }

        redir?.SubNavigation?.Invoke();

        _afterNavigating?.Invoke(pageType, p);


        if (_isFirstNavigation)
        {
            _isFirstNavigation = false;
            if (IsMainInstance)
            {
                OnFirstNavigation?.Invoke();
                if (Application.Current is Core.IWindowedApplication wApp && wApp.WindowHandle is { } hWnd)
                {
                    _ = Extensions.ShowWindow(hWnd, Extensions.SHOW_WINDOW_CMD.SW_SHOWMAXIMIZED);
                }
            }
        }

        return pageType;
    }

    public void NavigateTo<TPage>() where TPage : Page
    {
        AsyncTasks.RunInUINoWait(() => NavigateInternal(new Navigation(typeof(TPage), null), true));
    }

    public void NavigateTo<TPage, TParameter>(TParameter p) where TPage : Page
    {
        AsyncTasks.RunInUINoWait(() => NavigateInternal(new Navigation(typeof(TPage), p), true));
    }

    public void NavigateTo<TParameter>(Type t, TParameter p)
    {
        AsyncTasks.RunInUINoWait(() => NavigateInternal(new Navigation(t, p), true));
    }

    public void ReNavigate()
    {
        AsyncTasks.RunInUINoWait(() => NavigateInternal(new Navigation(null, null), pushToVisited: false));
    }

    public void NavigateTo(object o)
    {
        if (o is not null)
        {
            AsyncTasks.RunInUINoWait(() => NavigateInternal(new Navigation(o), true));
        }
    }

    public void ForgetNavigationTo<TPage>() where TPage : Page
    {
        if (_visited.TryPeek(out Navigation p))
        {
            if (p.Page == typeof(TPage))
            {
                _ = _visited.TryPop(out _);
            }
            else
            {
                RunningLog.Instance.WriteLine("Attempted to forget navigation to page {0} but the last page was {1}",
                    typeof(TPage), p.Page);
            }
        }
    }

    void PushToVisited(Navigation p)
    {
        bool push = true;
        if (_visited.TryPeek(out var peek))
        {
            push = peek.Page != p.Page || peek.Parameter != p.Parameter;
            List<Navigation> tempVisited = new(_visited.Count);
            while (_visited.TryPop(out var n))
            {
                if (p.Page != n.Page || p.Parameter == n.Parameter)
                {
                    tempVisited.Add(n);
                    continue;
                }

                if (n.Parameter is ViewModelBase vm)
                {
                    if (!vm.DataServiceObject)
                    {
                        vm.Dispose();
                    }

                    tempVisited.Add(p);
                    if (ReferenceEquals(n, peek))
                    {
                        push = false;
                    }
                }
                else
                {
                    tempVisited.Add(n);
                }
            }

            for (int i = tempVisited.Count - 1; i >= 0; i--)
            {
                _visited.Push(tempVisited[i]);
            }
        }

        if (push)
        {
            _visited.Push(p);
        }
    }

    public void NavigateBack(bool removeLast = true)
    {
        if (removeLast)
        {
            if (_visited.TryPop(out var last) && _visited.IsEmpty && _lastRedirectionDst != last.Page &&
                null == _selectDefaultNavigation)
            {
                _visited.Push(last);
            }
        }

        if (!_visited.IsEmpty)
        {
            ReNavigate();
            return;
        }

        var defaultNavigation = _selectDefaultNavigation?.Invoke() ?? new Navigation(_lastRedirectionDst, null);
        AsyncTasks.RunInUINoWait(() => NavigateInternal(defaultNavigation, pushToVisited: false));
    }

    public void NavigateToDefault()
    {
        ResetNavigation();
        var defaultNavigation = _selectDefaultNavigation();
        AsyncTasks.RunInUINoWait(() => NavigateInternal(defaultNavigation, pushToVisited: false));
    }


    public void ResetNavigation()
    {
        ResetPageType();
        _visited.Clear();
    }

    public void ResetPageType()
    {
        CurrentSourcePageType = null;
    }


    public void AddRedirector(NavigationRedirect n)
    {
        lock (_redirects)
        {
            if (!_redirects.Contains(n))
                _redirects.Add(n);
        }
    }

    public void RemoveRedirector(NavigationRedirect n)
    {
        lock (_redirects)
        {
            _ = _redirects.Remove(n);
        }
    }

    private Redirect GetRedirectionType(Type t)
    {
        Redirect r = null;

        lock (_redirects)
        {
            foreach (NavigationRedirect n in _redirects)
            {
                var redirect = n.Invoke(t);
                if (redirect is not null && redirect.Allowed && t != redirect.Navigation.Page)
                {
                    r = redirect;
                    break;
                }
            }
        }

        return r;
    }

    public bool IsMainInstance { get; set; }

    public Action OnFirstNavigation { get; set; }

    Type _lastRedirectionDst = null;
}
