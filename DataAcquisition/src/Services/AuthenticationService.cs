/*
 * Plain data types for a user account and for the outcome of registration and login, each result
 * carrying a success flag, an error message and the user involved.
 */
using System;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using DataAcquisition.Helpers;

namespace DataAcquisition.Services
{
    public class User
    {
        public int Id { get; set; }
        public string Email { get; set; } = string.Empty;
        public string Username { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        /// <summary>
        /// LastLogin and CreatedAt hold DateTime.MinValue until a value is assigned.
        /// </summary>
        public DateTime LastLogin { get; set; } = DateTime.MinValue;
        public DateTime CreatedAt { get; set; } = DateTime.MinValue;
    }

    /// <summary>
    /// Résultat d'inscription
    /// </summary>
    public class RegistrationResult
    {
        public bool IsSuccess { get; set; }
        /// <summary>
        /// Has no default, so it stays null unless set, as User does.
        /// </summary>
        public string ErrorMessage { get; set; }
        public User User { get; set; }
    }

    /// <summary>
    /// Résultat de login
    /// </summary>
    public class AuthenticationResult
    {
        public bool IsSuccess { get; set; }
        public string ErrorMessage { get; set; }
        public User User { get; set; }
    }
}
