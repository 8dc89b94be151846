/*
 * Contract for objects that refresh their visuals from two float time values and receive key
 * presses as Unity KeyCode values and mouse events as MouseButtonEventArgs.
 */
using System.Windows.Controls;
using UnityEngine;

namespace DarkQuestSilverlight
{
    public interface IUpdateVisuals
    {
        void UpdateVisuals(float elapsed_time, float elapsed_time_start);

        void OnAppKeyDown(KeyCode key);

        void OnAppKeyUp(KeyCode key);


        void OnLeftButtonDown(MouseButtonEventArgs e);

        void OnLeftButtonUp(MouseButtonEventArgs e);

        void OnDoubleLeftButtonUp(MouseButtonEventArgs e);



        void OnRightButtonDown(MouseButtonEventArgs e);

        void OnRightButtonUp(MouseButtonEventArgs e);


        /// <summary>
        /// Mouse movement also arrives as MouseButtonEventArgs, the same argument type the button
        /// events use.
        /// </summary>
        void OnMouseMove(MouseButtonEventArgs e);
    }
}
