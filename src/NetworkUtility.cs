/*
 * Lets the same call work online and offline. Each RPC overload passes the method as a delegate,
 * and Send either sends it by name through the target's enabled NetworkView or runs a closure over
 * the same arguments right here. Instantiate chooses between network and local spawning by the
 * peer state.
 */
using System;
using UnityEngine;

namespace JALDADOR
{
	/// <summary>
	/// 通信対戦とオフラインで共通に使える RPC / Instantiate.
	/// NetworkView が有効なら名前で RPC を送り、無効ならその場で直接呼び出す.
	/// </summary>
	public static class NetworkUtility
	{
		static NetworkView GetOnlineView(MonoBehaviour target)
		{
			var view = target.GetComponent<NetworkView>();
			// A NetworkView that is present but disabled counts as offline.
			return (view && view.enabled) ? view : null;
		}

		static void Send(MonoBehaviour target, RPCMode mode, Delegate method, Action local, params object[] args)
		{
			var view = GetOnlineView(target);
			if (view)
				view.RPC(method.Method.Name, mode, args);
			else
				local();
		}

		public static void RPC(MonoBehaviour target, RPCMode mode, Action method)
		{
			Send(target, mode, method, method);
		}

		public static void RPC<T1>(MonoBehaviour target, RPCMode mode, Action<T1> method, T1 a1)
		{
			Send(target, mode, method, () => method(a1), a1);
		}

		public static void RPC<T1, T2>(MonoBehaviour target, RPCMode mode, Action<T1, T2> method, T1 a1, T2 a2)
		{
			Send(target, mode, method, () => method(a1, a2), a1, a2);
		}

		public static void RPC<T1, T2, T3>(MonoBehaviour target, RPCMode mode, Action<T1, T2, T3> method, T1 a1, T2 a2, T3 a3)
		{
			Send(target, mode, method, () => method(a1, a2, a3), a1, a2, a3);
		}

		public static void RPC<T1, T2, T3, T4>(MonoBehaviour target, RPCMode mode, Action<T1, T2, T3, T4> method, T1 a1, T2 a2, T3 a3, T4 a4)
		{
			Send(target, mode, method, () => method(a1, a2, a3, a4), a1, a2, a3, a4);
		}

		public static void RPC<T1, T2, T3, T4, T5, T6>(MonoBehaviour target, RPCMode mode, Action<T1, T2, T3, T4, T5, T6> method, T1 a1, T2 a2, T3 a3, T4 a4, T5 a5, T6 a6)
		{
			Send(target, mode, method, () => method(a1, a2, a3, a4, a5, a6), a1, a2, a3, a4, a5, a6);
		}

		/// <summary>
		/// target を操作しているピア (その NetworkView の持ち主) だけで実行させる.
		/// </summary>
		public static void RPC<T1>(MonoBehaviour target, Action<T1> method, T1 a1)
		{
			var view = target.GetComponent<NetworkView>();
			// This overload has no offline branch. It always sends through target's NetworkView,
			// to view.owner alone.
			view.RPC(method.Method.Name, view.owner, a1);
		}

		public static T Instantiate<T>(GameObject prefab, Vector3 position, Quaternion rotation, int group) where T : Component
		{
			// Both server and client use Network.Instantiate, so every peer gets the object in
			// group. Offline, group is unused.
			if (Network.peerType != NetworkPeerType.Disconnected)
				return ((GameObject)Network.Instantiate(prefab, position, rotation, group)).GetComponent<T>();
			return UnityEngine.Object.Instantiate(prefab, position, rotation).GetComponent<T>();
		}
	}
}
