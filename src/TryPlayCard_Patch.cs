/*
 * Intercepts each attempt to play a card so that a quiz can decide whether the play happens. The
 * prefix stores the card-play node and target, marks the UI as waiting, and returns false to skip
 * the original method. ResumePlay later calls the same method again by reflection with _isResuming
 * set, so the prefix lets that call through. CancelIntercept only clears the stored play. One play
 * is held at a time, and other attempts are blocked until the state is cleared.
 */
using System;
using System.Reflection;
using HarmonyLib;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Logging;

namespace EnglishLearning.Scripts;

[HarmonyPatch(typeof(NCardPlay), "TryPlayCard")]
public static class TryPlayCard_Patch
{
    public static NCardPlay? PendingInstance { get; private set; }
    public static Creature? PendingTarget { get; private set; }
    
    private static readonly object _lock = new();
    private static bool _waitingForUI = false;
    /// <summary>
    /// The flag is thread-static, so only the thread carrying out the resume bypasses the
    /// intercept.
    /// </summary>
    [ThreadStatic] private static bool _isResuming;

    /// <summary>
    /// Returning true runs the original TryPlayCard, and returning false skips it.
    /// </summary>
    static bool Prefix(NCardPlay __instance, Creature? target)
    {
        if (_isResuming)
        {
            Log.Debug("Resuming play, skipping intercept");
            return true;
        }

        lock (_lock)
        {
            if (_waitingForUI)
            {
                Log.Warn("Already waiting for UI, blocking this call");
                return false;
            }
            
            if (PendingInstance != null)
            {
                Log.Warn($"Already have pending play (Instance: {PendingInstance.GetType().Name}), skipping");
                return false;
            }
            
            Log.Info($"Intercepted card play: {__instance.GetType().Name}");
            
            PendingInstance = __instance;
            PendingTarget = target;
            _waitingForUI = true;
        }
        
        try
        {
            if (QuizManager.Instance != null)
            {
                QuizManager.Instance.ShowQuiz();
            }
            else
            {
                // Without a manager, the held state is cleared and the play proceeds normally. The
                // same happens when showing the quiz throws.
                Log.Error("QuizManager not initialized, allowing play");
                ClearState();
                return true;
            }
        }
        catch (Exception ex)
        {
            Log.Error($"Error showing quiz UI: {ex}");
            ClearState();
            return true;
        }

        // The card play stays held until the quiz panel calls ResumePlay or CancelIntercept.
        return false;
    }

    public static void ResumePlay()
    {
        if (PendingInstance == null || !_waitingForUI)
        {
            Log.Error("No pending instance to resume or not waiting for UI");
            return;
        }

        Log.Info("Resuming card play...");
        
        // This is set before the reflective call, so the re-entered Prefix returns true instead of
        // intercepting again.
        _isResuming = true;

        try
        {
            var method = typeof(NCardPlay).GetMethod("TryPlayCard", 
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            
            if (method == null)
            {
                Log.Error("Could not find TryPlayCard method via reflection");
                return;
            }

            // 释放锁定状态，允许后续调用
            lock (_lock)
            {
                // The waiting flag is cleared before the call so the nested Prefix is not blocked
                // by the UI check.
                _waitingForUI = false;
            }

            // 重新执行出牌方法
            method.Invoke(PendingInstance, [PendingTarget]);
            
            Log.Info("Card play resumed successfully");
        }
        catch (Exception ex)
        {
            Log.Error($"Error resuming play: {ex}");
        }
        finally
        {
            // The finally block clears the stored play even after an exception or the early return
            // above. This way a failed resume does not block later plays.
            ClearState();
            _isResuming = false;
        }
    }

    private static void ClearState()
    {
        lock (_lock)
        {
            PendingInstance = null;
            PendingTarget = null;
            _waitingForUI = false;
        }
    }

    public static void CancelIntercept()
    {
        Log.Info("Cancelling card play intercept");
        ClearState();
    }
}
