/*
 * Adapts one delegate to both the Android task and Play Core task failure-listener interfaces,
 * forwarding the Java exception unchanged to the callback.
 */
using System;
using Android.Gms.Tasks;
using Java.Lang;


namespace AssemblyAndroidJava.onFailureListener;

internal class OnFailureListenerAdapter : Java.Lang.Object,  IOnFailureListener, Xamarin.Google.Android.Play.Core.Tasks.IOnFailureListener {

    internal Action<Java.Lang.Exception> callback;

    public OnFailureListenerAdapter(Action<Java.Lang.Exception> callback) {
      this.callback = callback;
    }

    public void OnFailure(Java.Lang.Exception exc) {
      callback.Invoke(exc);
    }

  }
