/*
 * Keeps a local SQLite cache in three tables: one token row, JSON responses keyed by a response
 * type plus plan and task ids, and chat JSON keyed by chat room code. The constructor opens the
 * connection and blocks until the tables exist, so every later call can rely on them. The public
 * response methods are thin wrappers that fix part of the key and hand it to one private save and
 * one private find. A read only sees a write when both build the same key, and 0 fills any id a
 * wrapper does not take. Saves that look up a row and then write it run inside a transaction.
 */
using SQLite;
using System;
using System.Threading.Tasks;
using zenvevan.Models;

namespace zenvevan.Data
{
    /// <summary>
    /// Local SQLite store of the signed-in user's token and of the raw JSON the services cache for
    /// offline use. Every cache has one row per key: a save replaces it, and a get returns null
    /// when nothing is stored for the key.
    /// </summary>
    public class ZenveVanDatabase
    {
        /// <summary>
        /// The single async connection every method goes through, opened once in the constructor.
        /// </summary>
        private readonly SQLiteAsyncConnection database;

        public ZenveVanDatabase(string dbPath)
        {
            database = new SQLiteAsyncConnection(dbPath);
            // Waits synchronously, so the constructor does not return before the three tables
            // exist and no later query can hit a missing table.
            database.CreateTablesAsync<JsonTokenUserTable, JsonResponsesTable, JsonChatResponseTable>().Wait();
        }

        #region Token
        public async Task<bool> ExistTokenAsync()
        {
            // True as soon as any token row exists, without reading the row.
            return await database.Table<JsonTokenUserTable>().CountAsync() > 0;
        }

        public Task<JsonTokenUserTable> GetTokenUserAsync()
        {
            // Null when no token is stored. Saves through this class clear the table first, so the
            // row found is the last one saved here.
            return database.Table<JsonTokenUserTable>().FirstOrDefaultAsync();
        }

        /// <summary>
        /// Replaces the stored token, whoever it belonged to.
        /// </summary>
        public Task SaveJsonTokenUserAsync(string jsonUserToken, int idUser)
        {
            // The delete and the insert run in one transaction, so a failing insert leaves the
            // previous token in place rather than an empty table.
            return database.RunInTransactionAsync(db =>
            {
                db.DeleteAll<JsonTokenUserTable>();
                db.Insert(new JsonTokenUserTable { IdUser = idUser, Token = jsonUserToken });
            });
        }

        public Task DeleteTokenUser()
        {
            // Clears every token row, after which ExistTokenAsync returns false.
            return database.DeleteAllAsync<JsonTokenUserTable>();
        }
        #endregion

        #region Responses
        public Task SaveJsonResponseAsync(string json, TypeResponse typeResponse)
        {
            // Both ids are 0, so this row is separate from any per-plan row of the same type. For
            // example, Plans saved here writes key (Plans, 0, 0), while
            // SaveJsonResponsePlanAsync(json, 5) writes (Plans, 5, 0).
            return SaveResponseAsync(json, typeResponse, 0, 0);
        }

        public Task<JsonResponsesTable> GetResponseAsync(TypeResponse typeResponse)
        {
            return FindResponseAsync(typeResponse, 0, 0);
        }

        /// <summary>
        /// One row per activated plan id.
        /// </summary>
        public Task SaveJsonResponsePlanAsync(string json, int idPlan)
        {
            return SaveResponseAsync(json, TypeResponse.Plans, idPlan, 0);
        }

        public Task<JsonResponsesTable> GetResponsePlanByIdAsync(int idPlan)
        {
            return FindResponseAsync(TypeResponse.Plans, idPlan, 0);
        }

        public Task SaveJsonResponseTaskByPlanAsync(string json, int idPlan, TypeResponse typeResponse)
        {
            // Writes (type, idPlan, 0), the same key that GetResponseTasksByPlanAsync(idPlan,
            // typeResponse) reads.
            return SaveResponseAsync(json, typeResponse, idPlan, 0);
        }

        public Task<JsonResponsesTable> GetResponseTasksByPlanAsync(int idPlan, TypeResponse typeResponse)
        {
            return FindResponseAsync(typeResponse, idPlan, 0);
        }

        /// <summary>
        /// All the tasks of an activated plan; read back by GetResponseTasksByPlanAsync(idPlan).
        /// </summary>
        public Task SaveJsonResponseTaskByPlanAsyncTest(string json, int idPlan)
        {
            // The fixed type makes this write the key that the one-argument
            // GetResponseTasksByPlanAsync reads. Passing GetTaskActivePlan to the three-argument
            // save reaches the same row.
            return SaveResponseAsync(json, TypeResponse.GetTaskActivePlan, idPlan, 0);
        }

        public Task<JsonResponsesTable> GetResponseTasksByPlanAsync(int idPlan)
        {
            return FindResponseAsync(TypeResponse.GetTaskActivePlan, idPlan, 0);
        }

        public Task SaveJsonResponseHistoryByPlanAsync(string json, int idPlan, TypeResponse typeResponse)
        {
            // History rows use the same key layout as task-list rows, so the same type and plan id
            // through either pair of methods lands on one row.
            return SaveResponseAsync(json, typeResponse, idPlan, 0);
        }

        public Task<JsonResponsesTable> GetResponseHistoryByPlanAsync(int idPlan, TypeResponse typeResponse)
        {
            return FindResponseAsync(typeResponse, idPlan, 0);
        }

        public Task SaveJsonResponseTaskAsync(string json, int idPlan, int idTask)
        {
            // Key (Task, idPlan, idTask). The matching read, GetResponseByIdTaskAsync, takes the
            // same two ids in the opposite order.
            return SaveResponseAsync(json, TypeResponse.Task, idPlan, idTask);
        }

        /// <summary>
        /// Takes the task id first, unlike SaveJsonResponseTaskAsync.
        /// </summary>
        public Task<JsonResponsesTable> GetResponseByIdTaskAsync(int idTask, int idPlan)
        {
            return FindResponseAsync(TypeResponse.Task, idPlan, idTask);
        }

        public Task SaveJsonResponsesTaskByPlanAsync(string json, int idPlan, int idTask, TypeResponse typeResponse)
        {
            // Like SaveJsonResponseTaskAsync but with the caller's type, so other kinds of
            // per-task data get rows of their own.
            return SaveResponseAsync(json, typeResponse, idPlan, idTask);
        }

        public Task<JsonResponsesTable> GetResponseByIdTaskIdPlanAsync(int idTask, int idPlan, TypeResponse typeResponse)
        {
            return FindResponseAsync(typeResponse, idPlan, idTask);
        }

        /// <summary>
        /// The only writer to the responses table. It overwrites the JSON of the row found for
        /// (type, plan, task), or creates that row, so each key keeps exactly one row.
        /// </summary>
        private Task SaveResponseAsync(string json, TypeResponse typeResponse, int idPlan, int idTask)
        {
            // The lookup and the write share one transaction and commit together.
            return database.RunInTransactionAsync(db =>
            {
                var row = db.Table<JsonResponsesTable>()
                    .Where(r => r.TypeResponse == typeResponse && r.IdPlan == idPlan && r.IdTask == idTask)
                    .FirstOrDefault();
                if (row == null)
                {
                    row = new JsonResponsesTable { TypeResponse = typeResponse, IdPlan = idPlan, IdTask = idTask };
                }
                row.JsonResponse = json;
                // A row built just above still has Id 0 and is inserted. A row that was found is
                // updated in place.
                if (row.Id == 0)
                    db.Insert(row);
                else
                    db.Update(row);
            });
        }

        /// <summary>
        /// Reads with exactly the key SaveResponseAsync writes, and returns null when that key was
        /// never saved.
        /// </summary>
        private Task<JsonResponsesTable> FindResponseAsync(TypeResponse typeResponse, int idPlan, int idTask)
        {
            return database.Table<JsonResponsesTable>()
                .Where(r => r.TypeResponse == typeResponse && r.IdPlan == idPlan && r.IdTask == idTask)
                .FirstOrDefaultAsync();
        }
        #endregion

        #region Chat
        /// <summary>
        /// Code of the newest message in the stored chat, or null when none is stored.
        /// </summary>
        public async Task<string> GetLastMessageCodeAsync(string chatRoomCode)
        {
            // ConfigureAwait(false) is used because the continuation only reads a property of the
            // row.
            var row = await GetChatResponseByCodeAsync(chatRoomCode).ConfigureAwait(false);
            // Null both when the room has no row and when its row holds no code.
            return row?.LastCodeChat;
        }

        public Task SaveJsonChatResponseAsync(string json, string chatRoomCode, string lastCodeChat, int idPlan)
        {
            return database.RunInTransactionAsync(db =>
            {
                // Rows are keyed by room code alone. IdPlan is overwritten on every save, so
                // DeleteAllChatResponses matches the plan id passed most recently.
                var row = db.Table<JsonChatResponseTable>().Where(r => r.ChatRoomCode == chatRoomCode).FirstOrDefault()
                    ?? new JsonChatResponseTable { ChatRoomCode = chatRoomCode };
                row.IdPlan = idPlan;
                row.JsonResponse = json;
                row.LastCodeChat = lastCodeChat;
                // Local clock time of this save, refreshed on each update.
                row.DateLastUpdate = DateTime.Now;
                if (row.Id == 0)
                    db.Insert(row);
                else
                    db.Update(row);
            });
        }

        public Task<JsonChatResponseTable> GetChatResponseByCodeAsync(string chatRoomCode)
        {
            // Null when this room code was never saved.
            return database.Table<JsonChatResponseTable>().Where(r => r.ChatRoomCode == chatRoomCode).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Drops the stored chats of every task of the plan.
        /// </summary>
        public Task DeleteAllChatResponses(int idPlan)
        {
            // Removes only rows whose stored IdPlan equals the argument. Rooms saved under other
            // plans stay.
            return database.Table<JsonChatResponseTable>().DeleteAsync(r => r.IdPlan == idPlan);
        }
        #endregion
    }
}
