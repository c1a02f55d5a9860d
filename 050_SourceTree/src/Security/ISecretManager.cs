/*
 * Stores SecureString secrets under a plain key or a category and key; SaveSecretByCategory
 * overloads accept SecureString or plain strings, with or without a username.
 * ReadAllEntriesByCategory yields string triples for a category, and DeleteSecretByCategory
 * removes one entry by category and key.
 */
using System;
using System.Collections.Generic;
using System.Security;
using SourceTree.Api.Utils;

namespace SourceTree.Security
{
    [ExperimentalApi()]
    public interface ISecretManager
    {
        SecureString ReadSecret(String key);

        void SaveSecret(String key, SecureString secret);

        void SaveSecretByCategory(String category, String key, String username, SecureString secret);

        void SaveSecretByCategory(String category, String key, String username, String secret);

        void SaveSecretByCategory(String category, String key, String secret);

        void SaveSecretByCategory(String category, String key, SecureString secret);

        SecureString ReadSecretByCategory(String category, String key);

        IEnumerable<Tuple<String, String, String>> ReadAllEntriesByCategory(String category);

        void DeleteSecretByCategory(String category, String key);
    }
}
