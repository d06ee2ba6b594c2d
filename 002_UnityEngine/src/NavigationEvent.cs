using System;
using UnityEngine;
using UnityEngine.Events;

//自定义UnityEngine.Transform类型的事件
[Serializable] public class NavigationEvent : UnityEvent<Transform>{}
