/*
 * Stand-in for the Windows "Microsoft dBASE Driver (*.dbf)" ODBC driver, which Debian does not have:
 * a small unixODBC driver. It takes the folder from the connection string's DBQ (backslashes are
 * folder separators) and answers "SELECT * FROM name[.anything]" from the dBASE III file name.dbf in
 * that folder, the name matched without regard to case. Every field comes back as text with its
 * trailing blanks removed, as the Windows driver returns character fields (other fields also lose
 * their leading blanks). Only the calls that OdbcConnection.Open and OdbcDataAdapter.Fill reach are
 * implemented, and SQLGetDiagField, without which unixODBC does not read a driver's SQLGetDiagRec.
 */
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sql.h>
#include <sqlext.h>

typedef struct { char state[6]; char message[1100]; int pending; } Diag;
typedef struct { Diag diag; } Env;
typedef struct { Diag diag; char folder[1024]; } Dbc;
typedef struct { char name[11], type; int offset, length; } Column;
typedef struct
{
    Diag diag;
    Dbc *dbc;
    unsigned char *data;
    long records, record, headerLength, recordLength, readOffset[256];
    int columns;
    Column column[256];
} Stmt;

static SQLRETURN fail(Diag *diag, const char *state, const char *message, const char *detail)
{
    strcpy(diag->state, state);
    snprintf(diag->message, sizeof diag->message, "[dBASE stand-in]%s%s", message, detail);
    diag->pending = 1;
    return SQL_ERROR;
}

static void copyText(const char *text, SQLCHAR *out, SQLSMALLINT size, SQLSMALLINT *length)
{
    if (length) *length = (SQLSMALLINT)strlen(text);
    if (out && size > 0) snprintf((char *)out, size, "%s", text);
}

SQLRETURN SQL_API SQLAllocHandle(SQLSMALLINT type, SQLHANDLE input, SQLHANDLE *output)
{
    if (type == SQL_HANDLE_ENV) *output = calloc(1, sizeof(Env));
    else if (type == SQL_HANDLE_DBC) *output = calloc(1, sizeof(Dbc));
    else if (type == SQL_HANDLE_STMT)
    {
        Stmt *stmt = calloc(1, sizeof(Stmt));
        stmt->dbc = input;
        *output = stmt;
    }
    else return SQL_ERROR;
    return SQL_SUCCESS;
}

static void closeCursor(Stmt *stmt)
{
    free(stmt->data);
    stmt->data = NULL;
    stmt->columns = 0;
    stmt->diag.pending = 0;
}

SQLRETURN SQL_API SQLFreeHandle(SQLSMALLINT type, SQLHANDLE handle)
{
    if (type == SQL_HANDLE_STMT) closeCursor(handle);
    free(handle);
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLFreeStmt(SQLHSTMT handle, SQLUSMALLINT option)
{
    if (option == SQL_DROP) return SQLFreeHandle(SQL_HANDLE_STMT, handle);
    if (option == SQL_CLOSE) closeCursor(handle);
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLSetEnvAttr(SQLHENV handle, SQLINTEGER attribute, SQLPOINTER value, SQLINTEGER length)
{
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLSetConnectAttr(SQLHDBC handle, SQLINTEGER attribute, SQLPOINTER value, SQLINTEGER length)
{
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLSetStmtAttr(SQLHSTMT handle, SQLINTEGER attribute, SQLPOINTER value, SQLINTEGER length)
{
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLDriverConnect(SQLHDBC handle, SQLHWND window, SQLCHAR *in, SQLSMALLINT inLength,
    SQLCHAR *out, SQLSMALLINT outSize, SQLSMALLINT *outLength, SQLUSMALLINT completion)
{
    Dbc *dbc = handle;
    char text[2048], *key, *end;
    DIR *dir;
    snprintf(text, sizeof text, "%.*s", inLength == SQL_NTS ? (int)strlen((char *)in) : inLength, (char *)in);
    copyText(text, out, outSize, outLength);
    for (key = text; *key; key++)
    {
        if (strncasecmp(key, "DBQ=", 4) == 0 && (key == text || key[-1] == ';'))
        {
            key += 4;
            if ((end = strchr(key, ';'))) *end = 0;
            for (end = key; *end; end++) if (*end == '\\') *end = '/';
            snprintf(dbc->folder, sizeof dbc->folder, "%s", key);
            if (!(dir = opendir(dbc->folder))) return fail(&dbc->diag, "HY000", " Not a valid path: ", key);
            closedir(dir);
            return SQL_SUCCESS;
        }
    }
    return fail(&dbc->diag, "HY000", " No DBQ folder in the connection string.", "");
}

SQLRETURN SQL_API SQLDisconnect(SQLHDBC handle)
{
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLGetInfo(SQLHDBC handle, SQLUSMALLINT type, SQLPOINTER value, SQLSMALLINT size, SQLSMALLINT *length)
{
    if (type == SQL_DRIVER_ODBC_VER) copyText("03.00", value, size, length);
    else if (type == SQL_DBMS_NAME) copyText("dBASE", value, size, length);
    else if (type == SQL_DBMS_VER || type == SQL_DRIVER_VER) copyText("01.00.0000", value, size, length);
    else if (type == SQL_IDENTIFIER_QUOTE_CHAR) copyText("`", value, size, length);
    else if (value) memset(value, 0, size > 0 ? size : 4);
    return SQL_SUCCESS;
}

/* Reads the dBASE III file for the table that the query names. */
SQLRETURN SQL_API SQLExecDirect(SQLHSTMT handle, SQLCHAR *query, SQLINTEGER queryLength)
{
    Stmt *stmt = handle;
    char text[1024], table[256], path[1400];
    struct dirent *entry;
    DIR *dir;
    FILE *file;
    long size, offset;
    closeCursor(stmt);
    snprintf(text, sizeof text, "%.*s", queryLength == SQL_NTS ? (int)strlen((char *)query) : (int)queryLength, (char *)query);
    if (sscanf(text, " %*[sS]%*[eE]%*[lL]%*[eE]%*[cC]%*[tT] * %*[fF]%*[rR]%*[oO]%*[mM] %255[^. ;]", table) != 1)
        return fail(&stmt->diag, "42000", " Only SELECT * FROM a table is supported: ", text);
    strcat(table, ".dbf");
    path[0] = 0;
    if ((dir = opendir(stmt->dbc->folder)))
    {
        while ((entry = readdir(dir)))
            if (strcasecmp(entry->d_name, table) == 0) snprintf(path, sizeof path, "%s/%s", stmt->dbc->folder, entry->d_name);
        closedir(dir);
    }
    if (!path[0] || !(file = fopen(path, "rb"))) return fail(&stmt->diag, "42S02", " Table not found: ", table);
    fseek(file, 0, SEEK_END);
    size = ftell(file);
    rewind(file);
    stmt->data = malloc(size + 1);
    size = (long)fread(stmt->data, 1, size, file);
    fclose(file);
    if (size < 32) return fail(&stmt->diag, "HY000", " Not a dBASE file: ", path);
    stmt->records = stmt->data[4] | stmt->data[5] << 8 | stmt->data[6] << 16 | (long)stmt->data[7] << 24;
    stmt->headerLength = stmt->data[8] | stmt->data[9] << 8;
    stmt->recordLength = stmt->data[10] | stmt->data[11] << 8;
    if (stmt->headerLength + stmt->records * stmt->recordLength > size) return fail(&stmt->diag, "HY000", " Not a dBASE file: ", path);
    /* Field descriptors of 32 bytes follow the header up to the 0x0D terminator; each record starts with its deletion flag. */
    for (offset = 1; 32 + 32 * (stmt->columns + 1) < stmt->headerLength && stmt->data[32 + 32 * stmt->columns] != 0x0D && stmt->columns < 256; stmt->columns++)
    {
        unsigned char *field = stmt->data + 32 + 32 * stmt->columns;
        memcpy(stmt->column[stmt->columns].name, field, 10);
        stmt->column[stmt->columns].type = (char)field[11];
        stmt->column[stmt->columns].offset = offset;
        stmt->column[stmt->columns].length = field[16];
        offset += field[16];
    }
    stmt->record = -1;
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLNumResultCols(SQLHSTMT handle, SQLSMALLINT *count)
{
    *count = ((Stmt *)handle)->columns;
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLRowCount(SQLHSTMT handle, SQLLEN *count)
{
    *count = -1;
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLColAttribute(SQLHSTMT handle, SQLUSMALLINT number, SQLUSMALLINT field, SQLPOINTER text,
    SQLSMALLINT size, SQLSMALLINT *length, SQLLEN *numeric)
{
    Stmt *stmt = handle;
    Column *column;
    if (number < 1 || number > stmt->columns) return fail(&stmt->diag, "07009", " Invalid column number.", "");
    column = &stmt->column[number - 1];
    if (field == SQL_DESC_NAME || field == SQL_COLUMN_NAME || field == SQL_DESC_LABEL || field == SQL_DESC_BASE_COLUMN_NAME)
        copyText(column->name, text, size, length);
    else if (field == SQL_DESC_TYPE || field == SQL_DESC_CONCISE_TYPE || field == SQL_COLUMN_TYPE)
        *numeric = SQL_VARCHAR;
    else if (field == SQL_DESC_NULLABLE || field == SQL_COLUMN_NULLABLE)
        *numeric = SQL_NULLABLE;
    else if (field == SQL_DESC_LENGTH || field == SQL_COLUMN_LENGTH || field == SQL_DESC_OCTET_LENGTH
        || field == SQL_DESC_DISPLAY_SIZE || field == SQL_DESC_PRECISION || field == SQL_COLUMN_PRECISION)
        *numeric = column->length;
    else if (numeric)
        *numeric = 0;
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLFetch(SQLHSTMT handle)
{
    Stmt *stmt = handle;
    do stmt->record++;
    while (stmt->record < stmt->records && stmt->data[stmt->headerLength + stmt->record * stmt->recordLength] == '*');
    memset(stmt->readOffset, 0, sizeof stmt->readOffset);
    return stmt->record < stmt->records ? SQL_SUCCESS : SQL_NO_DATA;
}

/* Returns the field as text, in parts when the buffer is short, as SQL_C_CHAR or SQL_C_WCHAR. */
SQLRETURN SQL_API SQLGetData(SQLHSTMT handle, SQLUSMALLINT number, SQLSMALLINT type, SQLPOINTER target,
    SQLLEN size, SQLLEN *length)
{
    Stmt *stmt = handle;
    Column *column;
    unsigned char *value;
    long count, left, unit = type == SQL_C_WCHAR ? 2 : 1, room, i;
    if (number < 1 || number > stmt->columns || stmt->record < 0 || stmt->record >= stmt->records)
        return fail(&stmt->diag, "07009", " Invalid column number.", "");
    column = &stmt->column[number - 1];
    value = stmt->data + stmt->headerLength + stmt->record * stmt->recordLength + column->offset;
    count = column->length;
    while (count > 0 && (value[count - 1] == ' ' || value[count - 1] == 0)) count--;
    while (column->type != 'C' && count > 0 && value[0] == ' ') value++, count--;
    if (stmt->readOffset[number - 1] > 0 && stmt->readOffset[number - 1] >= count) return SQL_NO_DATA;
    value += stmt->readOffset[number - 1];
    left = count - stmt->readOffset[number - 1];
    if (length) *length = left * unit;
    room = size / unit - 1;
    if (room < 0) room = 0;
    if (room > left) room = left;
    for (i = 0; target && size >= unit && i <= room; i++)
    {
        unsigned char c = i < room ? value[i] : 0;
        if (unit == 2) ((SQLWCHAR *)target)[i] = c;
        else ((unsigned char *)target)[i] = c;
    }
    stmt->readOffset[number - 1] += room > 0 ? room : (left == 0 ? 1 : 0);
    if (room < left) return fail(&stmt->diag, "01004", " String data, right truncated.", ""), SQL_SUCCESS_WITH_INFO;
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLMoreResults(SQLHSTMT handle)
{
    return SQL_NO_DATA;
}

SQLRETURN SQL_API SQLGetDiagField(SQLSMALLINT type, SQLHANDLE handle, SQLSMALLINT record, SQLSMALLINT field,
    SQLPOINTER info, SQLSMALLINT size, SQLSMALLINT *length)
{
    Diag *diag = handle;
    if (field == SQL_DIAG_NUMBER) *(SQLINTEGER *)info = diag->pending;
    else if (record != 1 || !diag->pending) return SQL_NO_DATA;
    else if (field == SQL_DIAG_SQLSTATE) copyText(diag->state, info, size, length);
    else if (field == SQL_DIAG_MESSAGE_TEXT) copyText(diag->message, info, size, length);
    else if (field == SQL_DIAG_NATIVE) *(SQLINTEGER *)info = 0;
    else return SQL_ERROR;
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLGetDiagRec(SQLSMALLINT type, SQLHANDLE handle, SQLSMALLINT record, SQLCHAR *state,
    SQLINTEGER *nativeError, SQLCHAR *message, SQLSMALLINT size, SQLSMALLINT *length)
{
    Diag *diag = handle;
    if (record != 1 || !diag->pending) return SQL_NO_DATA;
    if (state) strcpy((char *)state, diag->state);
    if (nativeError) *nativeError = 0;
    copyText(diag->message, message, size, length);
    return SQL_SUCCESS;
}
