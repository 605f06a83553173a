/*
 * Implements the success listener of both the Android and Play Core task APIs with one delegate,
 * which receives the task result as a Java object.
 */
using System;
using Android.Gms.Tasks;
using Java.Lang;


namespace AssemblyAndroidJava.onSuccessListener;


 

internal class OnSuccessListenerAdapter : Java.Lang.Object, 
  Xamarin.Google.Android.Play.Core.Tasks.IOnSuccessListener,
  IOnSuccessListener {

    internal Action<Java.Lang.Object> callback;

    public OnSuccessListenerAdapter(Action<Java.Lang.Object> callback) {
      this.callback = callback;
    }

    public void OnSuccess(Java.Lang.Object result) {
      callback.Invoke(result);
    }
  }
